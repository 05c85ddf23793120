/*
 * Runs the report console command. It reads the snapshot path from the Source parameter and hands
 * it to a ReportBuilder built from the same parameter bag. All checks run in the constructor, so a
 * bad command line fails before Execute.
 */
#region Using Directives

using JetBrains.dotCover.ClientCore.Workspaces.Model;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;
using JetBrains.dotCover.Workspace.Contract.Reporting;
using JetBrains.dotCover.Workspace.Impl.CoverageTree.Model;
using JetBrains.dotCover.Workspace.Impl.Reporting.Model;
using JetBrains.dotCover.Workspace.Impl.Reporting.Model.Json;
using JetBrains.dotCover.Workspace.Impl.Reporting.Model.Xml;
using JetBrains.Lifetimes;
using JetBrains.Threading;
using JetBrains.Util;

#endregion

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Report
{
  internal class ReportCommand : IConsoleCommand
  {
    #region Private Fields

    private readonly IParameter<FileSystemPath> mySource;
    private readonly ReportBuilder myReportBuilder;

    #endregion

    #region Constructors & Destructor & Factory

    public ReportCommand(CommandExecutionContext context, IParametersBag bag)
    {
      mySource = new SourceParameter(bag, context.PathConverter);
      // The builder is created before the source check, so an error in the report parameters is
      // reported before a missing source.
      myReportBuilder = new ReportBuilder(context, bag);
      mySource.ValidateHasValue();
    }

    #endregion

    #region Public Methods

    public void Execute()
    {
      // The required source has been checked, so mySource.Value holds the snapshot path to read.
      myReportBuilder.BuildReports(mySource.Value);
    }
#endregion
  }
}
