/*
 * Builds an uncovered-lines report through its builder component. The command reads an optional
 * SourcesRoot path when it is created. It is the only command shown that needs no coverage tree,
 * so when it is the sole report, ReportBuilder skips the tree build. Execute passes the output
 * path and the sources root, or null when none was given.
 */
using System.Threading.Tasks;
using JetBrains.dotCover.ClientCore.Workspaces.Model;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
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
  internal class UncoveredLinesReportCommandFactory : ISpecificReportCommandFactory
  {
    #region Implementation of ISpecificReportCommandFactory

    /// <summary>
    /// False, so ReportBuilder warns, without failing, when IncludePerTestInfo is given.
    /// </summary>
    public bool SupportIncludePerTestInfo => false;

    public ISpecificReportCommand Create(CommandExecutionContext context, IParametersBag bag)
    {
      return new UncoveredLinesReportCommand(context, bag);
    }
    #endregion
  }

  internal class UncoveredLinesReportCommand : ISpecificReportCommand
  {
    private readonly IParameter<FileSystemPath> mySourcesRoot;

    /// <summary>
    /// The root is checked when the command is created, inside the ReportBuilder constructor, so a
    /// missing directory fails before any snapshot is opened.
    /// </summary>
    public UncoveredLinesReportCommand(CommandExecutionContext context, IParametersBag bag)
    {
      mySourcesRoot = new PathParameter(bag, context.PathConverter, "SourcesRoot");
      // An absent SourcesRoot is allowed; only a given path must be an existing directory.
      if (mySourcesRoot.HasValue)
        mySourcesRoot.ValidateDirectoryExists();
    }

    #region Implementation of ISpecificReportCommand
    public bool RequiresHotSpots()
    {
      return false;
    }

    public bool RequiresCoverageTree(IWorkspace workspace,
                                     bool hideAutoProperties,
                                     bool filterTypeMembers,
                                     out TypeMembersProcessingMode? requiredTypeMembersProcessingMode,
                                     out MetadataNodesPresentationSettings requiredNodesPresentationSettings)
    {
      // Returning false with null outputs means ReportBuilder skips this command when it merges
      // tree requirements.
      requiredTypeMembersProcessingMode = null;
      requiredNodesPresentationSettings = null;
      return false;
    }

    public Task Execute(ILightContainer snapshotContainer, FileSystemPath output, ReportFeatures reportFeatures)
    {
      // reportFeatures is not passed on, so environment and per-test settings have no effect on
      // this report.
      return snapshotContainer.GetComponent<IUncoveredLinesReportBuilder>().BuildReport(
        output.FullPath,
        mySourcesRoot.HasValue ? mySourcesRoot.Value.FullPath : null,
        NullProgressId.Instance);
    }
    #endregion
  }
}
