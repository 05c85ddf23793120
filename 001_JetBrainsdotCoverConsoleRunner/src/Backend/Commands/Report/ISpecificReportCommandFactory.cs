/*
 * Report formats, and the factory contract that builds a report command for one of them and tells
 * whether per-test information can be included.
 */
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Report
{
  internal enum ReportType
  {
    Xml,
    DetailedXml,
    TeamCityXml,
    UncoveredLines,
    Html,
    Json,
    NDependXml,
    SummaryXml
  }


  internal interface ISpecificReportCommandFactory
  {
    ISpecificReportCommand Create(CommandExecutionContext context, IParametersBag bag);

    bool SupportIncludePerTestInfo { get; }
  }
}
