/*
 * Builds a summary report through the summary XML report builder component. Its factory returns a
 * new command that holds no state. The command always asks for a coverage tree in BasicAndDFA mode
 * and gives no presentation settings, so the settings are left to other commands. Execute runs
 * after ReportBuilder has finished the tree.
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
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Report
{
  internal class SummaryXmlReportCommandFactory : ISpecificReportCommandFactory
  {
    #region Implementation of ISpecificReportCommandFactory

    /// <summary>
    /// False, so ReportBuilder prints a warning, but still builds the report, when
    /// IncludePerTestInfo is also given.
    /// </summary>
    public bool SupportIncludePerTestInfo => false;

    public ISpecificReportCommand Create(CommandExecutionContext context, IParametersBag bag)
    {
      return new SummaryXmlReportCommand();
    }
    #endregion
  }

  internal class SummaryXmlReportCommand : ISpecificReportCommand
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
      // Fetch necessary information from coverage tree 
      requiredTypeMembersProcessingMode = TypeMembersProcessingMode.BasicAndDFA;
      // Null keeps ReportBuilder looking for settings from later commands. If this is the only
      // report, full node names are not pre-built.
      requiredNodesPresentationSettings = null;
      // The mode is fixed, so the flags are ignored. It can still lose to a higher mode asked for
      // by another command.
      return true;
    }

    public Task Execute(ILightContainer snapshotContainer, FileSystemPath output, ReportFeatures reportFeatures)
    {
      // ReportFeatures is passed through, but the factory declares no per-test support.
      return snapshotContainer.GetComponent<ISummaryXmlReportBuilder>().BuildReport(
        output.FullPath,
        NullProgressId.Instance,
        reportFeatures);
    }
    #endregion
  }
}
