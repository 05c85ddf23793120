/*
 * Builds an NDepend coverage report from a snapshot. Unlike the HTML and JSON commands, its
 * coverage-tree request gets the type-member mode from the workspace's NDepend builder settings,
 * based on the caller's hideAutoProperties and filterTypeMembers flags. Execute resolves the
 * NDepend builder from the snapshot container and passes it the output path and report features.
 * Hot spots are never required.
 */
using System.Threading.Tasks;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.Reporting;
using JetBrains.dotCover.Workspace.Impl.CoverageTree.Model.Interface;
using JetBrains.dotCover.Workspace.Impl.Reporting.Model.Interface.Xml;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Report
{
  internal class NDependReportCommand : ISpecificReportCommand
  {
    public bool RequiresHotSpots() => false;

    public bool RequiresCoverageTree(IWorkspace workspace, bool hideAutoProperties, bool filterTypeMembers,
      out TypeMembersProcessingMode? requiredTypeMembersProcessingMode,
      out MetadataNodesPresentationSettings requiredNodesPresentationSettings)
    {
      var reportBuilderSettings = workspace.GetComponent<INDependReportBuilderSettings>();
      // The settings choose the mode from both flags, and the result is passed out unchanged.
      requiredTypeMembersProcessingMode =
        reportBuilderSettings.GetRequiredTypeMembersProcessingMode(hideAutoProperties, filterTypeMembers);
      requiredNodesPresentationSettings = reportBuilderSettings.MetadataNodesPresentationSettings;
      return true;
    }

    public Task Execute(ILightContainer snapshotContainer, FileSystemPath output, ReportFeatures reportFeatures)
    {
      return snapshotContainer.GetComponent<INDependReportBuilder>()
        .BuildReport(output.FullPath, NullProgressId.Instance, reportFeatures);
    }
  }
}
