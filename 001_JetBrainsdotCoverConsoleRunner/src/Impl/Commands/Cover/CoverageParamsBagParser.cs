/*
 * Fills a CoverageParams from a flat parameters bag, looking up each setting by key name. A
 * setting whose key is absent keeps its current value and origin, so this can run over params that
 * already hold defaults or values from another source. A malformed boolean or filter string stops
 * parsing with BagParserException. Settings assigned before that point stay updated.
 */
using System;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Cover
{
  internal class CoverageParamsBagParser : IParametersParser<CoverageParams>
  {
    public const string TargetExecutableArgumentName = "TargetExecutable";
    public const string TargetArgumentsArgumentName = "TargetArguments";
    public const string TargetWorkingDirArgumentName = "TargetWorkingDir";
    public const string TempDirArgumentName = "TempDir";
    public const string FiltersArgumentName = "Filters";
    public const string SymbolSearchPathArgumentName = "SymbolSearchPath";
    public const string InheritConsoleArgumentName = "InheritConsole";
    /// <summary>
    /// CoverageOutput and Output both feed the Output setting.
    /// </summary>
    public const string UniqueOutputArgumentName = "CoverageOutput";
    private const string OutputArgumentName = "Output";
    private const string CoreLogMaskArgumentName = "CoreLogMask";
    public const string AnalyseTargetArgumentsArgumentName = "AnalyseTargetArguments";

    public void Parse([NotNull]IParametersBag bag, [NotNull]CoverageParams parameters)
    {
      if (bag == null) throw new ArgumentNullException("bag");
      if (parameters == null) throw new ArgumentNullException("parameters");

      parameters.TargetExecutable.SetStringValueIfExists(bag, TargetExecutableArgumentName);
      parameters.TargetArguments.SetStringValueIfExists(bag, TargetArgumentsArgumentName);
      parameters.TargetWorkingDir.SetStringValueIfExists(bag, TargetWorkingDirArgumentName);
      parameters.TempDir.SetStringValueIfExists(bag, TempDirArgumentName);

      // CoverageOutput is checked first, so it wins when the bag holds both keys.
      parameters.Output.SetStringValueIfExists(bag, UniqueOutputArgumentName, OutputArgumentName);

      // The filter text uses the "+:"/"-:" grammar of CoverageFiltersStringParser.
      parameters.Filters.SetCoverageFiltersValueIfExists(bag, FiltersArgumentName);
      parameters.SymbolSearchPath.SetStringValueIfExists(bag, SymbolSearchPathArgumentName);
      parameters.InheritConsole.SetBoolValueIfExists(bag, InheritConsoleArgumentName);
      parameters.CoreLogMask.SetStringValueIfExists(bag, CoreLogMaskArgumentName);
      parameters.AnalyseTargetArguments.SetBoolValueIfExists(bag, AnalyseTargetArgumentsArgumentName);
    }
  }
}
