/*
 * Builds a report through the XML report builder component. Its factory returns a new command that
 * holds no state. RequiresCoverageTree reads the processing mode and presentation settings from
 * the XML report builder settings in the workspace, and ReportBuilder merges them with those of
 * the other commands. Execute runs after the shared tree is ready. Because Xml is one of the types
 * listed in ReportBuilder, its presence also turns on GroupNamespaces.
 */
using System.Threading.Tasks;
using JetBrains.dotCover.ClientCore.Workspaces.Model;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.Reporting;
using JetBrains.dotCover.Workspace.Impl.CoverageTree.Model;
using JetBrains.dotCover.Workspace.Impl.CoverageTree.Model.Interface;
using JetBrains.dotCover.Workspace.Impl.Reporting.Model;
using JetBrains.dotCover.Workspace.Impl.Reporting.Model.Interface.Xml;
using JetBrains.dotCover.Workspace.Impl.Reporting.Model.Xml;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Report
{
  internal class XmlReportCommandFactory : ISpecificReportCommandFactory
  {
    #region Implementation of ISpecificReportCommandFactory

    /// <summary>
    /// True, so IncludePerTestInfo is accepted without a warning.
    /// </summary>
    public bool SupportIncludePerTestInfo => true;

    public ISpecificReportCommand Create(CommandExecutionContext context, IParametersBag bag)
    {
      return new XmlReportCommand();
    }
    #endregion
  }

  internal class XmlReportCommand : ISpecificReportCommand
  {
    #region Implementation of ISpecificReportCommand
    public bool RequiresHotSpots()
    {
      return false;
    }

    public bool RequiresCoverageTree(IWorkspace workspace,
                                     bool hideAutoProperties, bool filterTypeMembers,
                                     out TypeMembersProcessingMode? requiredTypeMembersProcessingMode,
                                     out MetadataNodesPresentationSettings requiredNodesPresentationSettings)
    {
      var reportBuilderSettings = workspace.GetComponent<IXmlReportBuilderSettings>();

      // The mode depends on both flags. ReportBuilder keeps the highest mode that any command asks
      // for.
      requiredTypeMembersProcessingMode = reportBuilderSettings.GetRequiredTypeMembersProcessingMode(hideAutoProperties, filterTypeMembers);
      // ReportBuilder uses these settings only if they are the first non-null ones in command
      // order.
      requiredNodesPresentationSettings = reportBuilderSettings.MetadataNodesPresentationSettings;
      return true;
    }

    public Task Execute(ILightContainer snapshotContainer, FileSystemPath output, ReportFeatures reportFeatures)
    {
      // The full output path and the merged report features go to the builder, and a null progress
      // id means no progress is shown.
      return snapshotContainer.GetComponent<IXmlReportBuilder>().BuildReport(
        output.FullPath,
        NullProgressId.Instance,
        reportFeatures);
    }
    #endregion
  }

}
