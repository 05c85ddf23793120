/*
 * Builds one report type through the detailed XML report builder component. The factory returns a
 * new command that holds no state. ReportBuilder uses the command in two phases. First it calls
 * RequiresCoverageTree on every command to set up one shared coverage tree build. Then, once the
 * tree is ready, it calls Execute with the snapshot container and the output path that matches
 * this command's position.
 */
using System.Threading.Tasks;
using JetBrains.dotCover.ClientCore.Workspaces.Model;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.Filtering;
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
  internal class DetailedXmlReportCommandFactory : ISpecificReportCommandFactory
  {
    #region Implementation of ISpecificReportCommandFactory

    /// <summary>
    /// True, so ReportBuilder prints no warning when IncludePerTestInfo is given together with this
    /// report type.
    /// </summary>
    public bool SupportIncludePerTestInfo => true;

    public ISpecificReportCommand Create(CommandExecutionContext context, IParametersBag bag)
    {
      return new DetailedXmlReportCommand();
    }
    #endregion
  }

  internal class DetailedXmlReportCommand : ISpecificReportCommand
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
      // The settings come from the workspace rather than the snapshot container, because this is
      // called before the snapshot is handled.
      var reportBuilderSettings = workspace.GetComponent<IDetailedXmlReportBuilderSettings>();

      // The mode depends on both flags. ReportBuilder keeps the highest mode that any command asks
      // for, so this can raise the mode used by the other reports.
      requiredTypeMembersProcessingMode = reportBuilderSettings.GetRequiredTypeMembersProcessingMode(hideAutoProperties, filterTypeMembers);
      // ReportBuilder keeps the first non-null presentation settings among the commands, so the
      // order of report types decides which settings apply.
      requiredNodesPresentationSettings = reportBuilderSettings.MetadataNodesPresentationSettings;
      return true;
    }

    public Task Execute(ILightContainer snapshotContainer, FileSystemPath output, ReportFeatures reportFeatures)
    {
      // A null progress id is passed, so no progress is shown; ReportBuilder waits on the returned
      // task before it runs the next command.
      return snapshotContainer.GetComponent<IDetailedXmlReportBuilder>().BuildReport(
        output.FullPath,
        NullProgressId.Instance,
        reportFeatures);
    }
    #endregion
  }
}
