/*
 * Builds, once in the static constructor, the fixed lists of report builders, current command
 * factories and deprecated command factories that the runner looks up by name. The three analyze
 * factories wrap the same cover factory instances that sit in the current list, so both names
 * share one configured factory. CommandParameter picks a factory with SingleOrDefault, so names
 * accepted by the factories in one list must not overlap.
 */
using System.Collections.Generic;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Analyze;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover;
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
  internal static class ConsoleRunnerCommandsRegistry
  {
    /// <summary>
    /// Twelve current commands, in the order below.
    /// </summary>
    public static readonly IEnumerable<IConsoleCommandFactory> CommandFactories;
    /// <summary>
    /// Deprecated analyze aliases kept apart from the current list.
    /// </summary>
    public static readonly IEnumerable<IConsoleCommandFactory> ObsoleteFactories;
    /// <summary>
    /// Seven builders; ReportParameter searches them by ReportType or by concrete class.
    /// </summary>
    public static readonly IEnumerable<IReportBuilderCommand> ReportBuilderCommands;

    static ConsoleRunnerCommandsRegistry()
    {
      // This list is built before the factories because it does not depend on them.
      ReportBuilderCommands = new IReportBuilderCommand[]
      {
        new HtmlReportBuilderCommand(), new JsonReportBuilderCommand(), new XmlReportBuilderCommand(),
        new DetailedXmlReportBuilderCommand(), new TeamCityReportBuilderCommand(), new NDependReportBuilderCommand(),
        new UncoveredLinesReportCommand()
      };

      var coverCommandFactory = new CoverCommandFactory();
      var coverEverythingCommandFactory = new CoverEverythingCommandFactory();
      var coverServiceCommandFactory = new CoverServiceCommandFactory();
      var iisCommandFactory = new CoverIisCommandFactory();
      var reportCommandFactory = new ReportCommandFactory();
      var deleteCommandFactory = new DeleteCommandFactory();
      // Each analyze factory wraps a cover factory and takes its command name, a short alias and a
      // British spelling, for example "analyze", "a" and "analyse".
      var deprecatedAnalyzeCommandFactory = new UniversalAnalyzeCommandFactory(coverCommandFactory, "analyze", "a",
        "analyse");
      var analyzeEverythingCommandFactory = new UniversalAnalyzeCommandFactory(coverEverythingCommandFactory,
        "analyze-everything", "ae", "analyse-everything");
      var analyzeServiceCommandFactory = new UniversalAnalyzeCommandFactory(coverServiceCommandFactory,
        "analyze-service", "as", "analyse-service");
      var helpCommandFactory = new HelpCommandFactory();
      var listCommandFactory = new ListCommandFactory();
      var mergeCommandFactory = new MergeCommandFactory();
      var versionCommandFactory = new VersionCommandFactory();
      var zipCommandFactory = new ZipCommandFactory();
      var sendCommandFactory = new SendCommandFactory();

      // Every factory created above appears here except the three analyze wrappers.
      CommandFactories = new IConsoleCommandFactory[]
      {
        coverCommandFactory, coverEverythingCommandFactory, coverServiceCommandFactory,
        iisCommandFactory, reportCommandFactory, deleteCommandFactory, helpCommandFactory, listCommandFactory,
        mergeCommandFactory, versionCommandFactory, zipCommandFactory, sendCommandFactory
      };

      ObsoleteFactories = new IConsoleCommandFactory[]
      {
        deprecatedAnalyzeCommandFactory, analyzeEverythingCommandFactory, analyzeServiceCommandFactory
      };
    }
  }
}
