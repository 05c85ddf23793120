/*
 * Copies report settings from a parameter bag into ReportParams through BagParamsParserUtil:
 * source, output and report type as strings, and the environment-info flag as a bool. Source and
 * output are each looked up under two names, a report-specific one and a generic one.
 */
using JetBrains.dotCover.ConsoleRunner.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Report
{
  internal class ReportParamsBagParser : IParametersParser<ReportParams>
  {
    public const string UniqueSourceArgumentName = "ReportSource";
    private const string SourceArgumentName = "Source";

    public const string UniqueOutputArgumentName = "ReportOutput";
    private const string OutputArgumentName = "Output";

    public const string ReportTypeArgumentName = "ReportType";
    public const string IncludeEnvironmentSpecificInfoArgumentName = "IncludeEnvironmentSpecificInfo";

    public void Parse(IParametersBag bag, ReportParams parameters)
    {
      // In each of these calls the report-specific name is listed before the generic one, for
      // example ReportSource before Source.
      BagParamsParserUtil.SetStringValueIfExists(parameters.Source, bag, UniqueSourceArgumentName, SourceArgumentName);
      BagParamsParserUtil.SetStringValueIfExists(parameters.Output, bag, UniqueOutputArgumentName, OutputArgumentName);
      BagParamsParserUtil.SetStringValueIfExists(parameters.ReportType, bag, ReportTypeArgumentName);

      BagParamsParserUtil.SetBoolValueIfExists(parameters.IncludeEnvironmentSpecificInfo, bag, IncludeEnvironmentSpecificInfoArgumentName);
    }
  }
}
