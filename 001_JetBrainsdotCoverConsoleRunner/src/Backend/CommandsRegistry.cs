/*
 * Finds the command factory that handles a given command name, and the report factory for a given
 * report type. Top-level commands are resolved by asking every factory in CommandFactories whether
 * it can handle the name. Report types use a fixed dictionary lookup.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Util;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Everything;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.IIS;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.WindowsService;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Delete;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Help;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.List;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Merge;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Report;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Send;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Version;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Zip;

namespace JetBrains.dotCover.ConsoleRunner.Backend
{
  internal static class CommandsRegistry
  {
    /// <summary>
    /// Fixed list of top-level command factories. Each factory decides, through CanHandle, which
    /// names it accepts.
    /// </summary>
    public static IEnumerable<IConsoleCommandFactory> CommandFactories { get; } = new IConsoleCommandFactory[]
      {
        new CoverCommandFactory(),
        new CoverDotNetCommandFactory(),
        new CoverMonoCommandFactory(),
        new CoverEverythingCommandFactory(),
        new CoverServiceCommandFactory(),
        new CoverIisCommandFactory(),
        new ReportCommandFactory(),
        new DeleteCommandFactory(),
        new HelpCommandFactory(),
        new ListCommandFactory(),
        new MergeCommandFactory(),
        new VersionCommandFactory(),
        new ZipCommandFactory(),
        new SendCommandFactory()
      };
        
    /// <summary>
    /// Returns the one factory whose CanHandle accepts the name, or null when none does.
    /// SingleOrDefault throws if two factories accept the same name, so accepted names must not
    /// overlap across factories.
    /// </summary>
    public static IConsoleCommandFactory TryGetCommandFactory(string commandName)
    {
      return CommandFactories.SingleOrDefault(f => f.CanHandle(commandName));
    }


    /// <summary>
    /// One factory per report type. A type with no entry here has no report factory.
    /// </summary>
    private static readonly IDictionary<ReportType, ISpecificReportCommandFactory> ourReportCommandFactories = new Dictionary<ReportType, ISpecificReportCommandFactory>
    {
      { ReportType.Html, new HtmlReportCommandFactory() },
      { ReportType.Json, new JsonReportCommandFactory() },
      { ReportType.Xml, new XmlReportCommandFactory() },
      { ReportType.DetailedXml, new DetailedXmlReportCommandFactory() },
      { ReportType.TeamCityXml, new TeamCityReportCommandFactory() },
      { ReportType.NDependXml, new NDependReportCommandFactory() },
      { ReportType.UncoveredLines, new UncoveredLinesReportCommandFactory() },
      { ReportType.SummaryXml, new SummaryXmlReportCommandFactory() }
    };

    /// <summary>
    /// Looks up the report type with GetValueSafe instead of the indexer. Callers must handle the
    /// case where no factory is mapped.
    /// </summary>
    public static ISpecificReportCommandFactory TryGetSpecificReportCommandFactory(ReportType reportType)
    {
      return ourReportCommandFactories.GetValueSafe(reportType);
    }
  }
}
