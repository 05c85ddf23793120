/*
 * Builds a report through the TeamCity report builder component. Its factory returns a new command
 * that holds no state. RequiresCoverageTree reads the processing mode and presentation settings
 * from the TeamCity report builder settings in the workspace, and ReportBuilder merges them with
 * those of the other commands. Execute runs after the shared tree is ready and writes to the
 * output path that matches this command's position.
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
using JetBrains.dotCover.Workspace.Impl.Reporting.Model.Interface.Xml;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Report
{
  internal class TeamCityReportCommandFactory : ISpecificReportCommandFactory
  {
    #region Implementation of ISpecificReportCommandFactory

    /// <summary>
    /// True, so IncludePerTestInfo is accepted without a warning.
    /// </summary>
    public bool SupportIncludePerTestInfo => true;

    public ISpecificReportCommand Create(CommandExecutionContext context, IParametersBag bag)
    {
      return new TeamCityReportCommand();
    }
    #endregion
  }

  internal class TeamCityReportCommand : ISpecificReportCommand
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
      var reportBuilderSettings = workspace.GetComponent<ITeamCityReportBuilderSettings>();

      // The mode is computed from the auto-property and type-member filter flags. ReportBuilder
      // keeps the highest mode among all the commands.
      requiredTypeMembersProcessingMode = reportBuilderSettings.GetRequiredTypeMembersProcessingMode(hideAutoProperties, filterTypeMembers);
      // These settings win only if no earlier command supplied non-null ones.
      requiredNodesPresentationSettings = reportBuilderSettings.MetadataNodesPresentationSettings;
      return true;
    }

    public Task Execute(ILightContainer snapshotContainer, FileSystemPath output, ReportFeatures reportFeatures)
    {
      // ReportBuilder waits on this task before it starts the next report.
      return snapshotContainer.GetComponent<ITeamCityReportBuilder>().BuildReport(output.FullPath,
        NullProgressId.Instance,
        reportFeatures);
    }
    #endregion
  }
}
