/*
 * Fills CoverageParams from the command-line parameter bag with one BagParamsParserUtil call per
 * setting, each adding a value only when one of its names is present. Target executable, arguments
 * and working directory each accept two names: a unique "Coverage"-prefixed name and a plain one.
 * Flags go through the bool helper and filters through the filter helper. The symbol search path
 * accepts several values under its single name.
 */
using JetBrains.dotCover.ConsoleRunner.Parameters;


namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Cover
{
  internal class CoverageParamsBagParser : IParametersParser<CoverageParams>
  {
    /// <summary>
    /// The unique names are public constants and can be used outside this parser; the plain names
    /// are private.
    /// </summary>
    public const string UniqueTargetExecutableArgumentName = "CoverageTargetExecutable";
    private const string TargetExecutableArgumentName = "TargetExecutable";

    public const string UniqueTargetArgumentsArgumentName = "CoverageTargetArguments";
    private const string TargetArgumentsArgumentName = "TargetArguments";

    public const string UniqueTargetWorkingDirArgumentName = "CoverageTargetWorkingDir";
    private const string TargetWorkingDirArgumentName = "TargetWorkingDir";

    private const string OutputArgumentName = "Output";
    private const string FiltersArgumentName = "Filters";
    private const string CoreLogMaskArgumentName = "CoreLogMask";
    private const string TempDirArgumentName = "TempDir";
    private const string InheritConsoleArgumentName = "InheritConsole";
    /// <summary>
    /// The bag name is "AnalyseArgs", while the XML element for the same setting is
    /// "AnalyseArguments".
    /// </summary>
    private const string AnalyseArgumentsArgumentName = "AnalyseArgs";
    private const string SymbolSearchPathArgumentName = "SymbolSearchPath";

    public void Parse(IParametersBag bag, CoverageParams parameters)
    {
      BagParamsParserUtil.AddStringIfExists(parameters.TargetExecutable, bag, UniqueTargetExecutableArgumentName,
              TargetExecutableArgumentName);
      BagParamsParserUtil.AddStringIfExists(parameters.TargetArguments, bag, UniqueTargetArgumentsArgumentName,
        TargetArgumentsArgumentName);
      BagParamsParserUtil.AddStringIfExists(parameters.TargetWorkingDir, bag, UniqueTargetWorkingDirArgumentName,
        TargetWorkingDirArgumentName);
      BagParamsParserUtil.AddStringIfExists(parameters.Output, bag, OutputArgumentName);
      BagParamsParserUtil.AddFiltersIfExist(parameters.Filters, bag, FiltersArgumentName);
      BagParamsParserUtil.AddBoolIfExists(parameters.AnalyseTargetArguments, bag, AnalyseArgumentsArgumentName);
      BagParamsParserUtil.AddStringIfExists(parameters.CoreLogMask, bag, CoreLogMaskArgumentName);
      BagParamsParserUtil.AddStringIfExists(parameters.TempDir, bag, TempDirArgumentName);
      BagParamsParserUtil.AddBoolIfExists(parameters.InheritConsole, bag, InheritConsoleArgumentName);
      BagParamsParserUtil.AddMultipleStringValuesIfExist(parameters.SymbolSearchPath, bag, new string[] { SymbolSearchPathArgumentName });
    }
  }
}
