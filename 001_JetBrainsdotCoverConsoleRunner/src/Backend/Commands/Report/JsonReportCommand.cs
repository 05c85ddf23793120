/*
 * Builds a JSON coverage report by resolving the JSON report builder from the snapshot container
 * and passing it the output path and report features. The command holds no state. Its
 * coverage-tree request uses a fixed type-member mode and the node presentation settings from the
 * workspace's JSON builder settings, and it never needs hot spots.
 */
using System.Threading.Tasks;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.Reporting;
using JetBrains.dotCover.Workspace.Impl.CoverageTree.Model.Interface;
using JetBrains.dotCover.Workspace.Impl.Reporting.Model.Interface.Json;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Report
{
  internal class JsonReportCommand : ISpecificReportCommand
  {
    public bool RequiresHotSpots() => false;

    /// <summary>
    /// Both filter flags are ignored, so the mode is the same whatever the caller passes.
    /// </summary>
    public bool RequiresCoverageTree(IWorkspace workspace, bool hideAutoProperties, bool filterTypeMembers,
      out TypeMembersProcessingMode? requiredTypeMembersProcessingMode,
      out MetadataNodesPresentationSettings requiredNodesPresentationSettings)
    {
      var reportBuilderSettings = workspace.GetComponent<IJsonReportBuilderSettings>();
      requiredTypeMembersProcessingMode = TypeMembersProcessingMode.TypeAndNamespaceNodesWithTypeMembersOnly;
      requiredNodesPresentationSettings = reportBuilderSettings.MetadataNodesPresentationSettings;
      return true;
    }

    public Task Execute(ILightContainer snapshotContainer, FileSystemPath output, ReportFeatures reportFeatures)
    {
      // The report features object is passed to the builder as received, and no progress is
      // reported.
      return snapshotContainer.GetComponent<IJsonReportBuilder>()
        .BuildReport(output.FullPath, NullProgressId.Instance, reportFeatures);
    }
  }
}
