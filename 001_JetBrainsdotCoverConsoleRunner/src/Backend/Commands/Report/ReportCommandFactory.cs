/*
 * Registers the "report" console command, with the short name "r", the help text from
 * ReportCommandHelp.txt and support for all platforms. It creates a ReportCommand for each
 * invocation.
 */
#region Using Directives

using JetBrains.dotCover.ClientCore;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;
using JetBrains.dotCover.Workspace.Contract;
using JetBrains.dotCover.Workspace.Contract.Reporting;
using JetBrains.Util;
using JetBrains.Util.Util;

#endregion

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Report
{
  internal class ReportCommandFactory : ConsoleCommandFactoryBase
  {
    #region Constructors & Destructor

    public ReportCommandFactory()
      : base("report", "r", new HelpResource("ReportCommandHelp.txt"), true, SupportedPlatforms.All)
    {
    }

    #endregion

    #region Overwritten Methods

    public override IConsoleCommand CreateCommand(string commandName, CommandExecutionContext context, IParametersBag bag)
    {
      // Each call builds a new command, so parameter validation runs again for every invocation.
      return new ReportCommand(context, bag);
    }

    #endregion
  }
}
