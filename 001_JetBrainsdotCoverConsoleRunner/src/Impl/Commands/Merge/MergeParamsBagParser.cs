/*
 * Copies merge settings from the bag entries named "Source", "TempDir", "Output" and "MergeType"
 * into MergeParams through BagParamsParserUtil. Sources are added to the list, while the other
 * three are each set as a single value.
 */
using JetBrains.dotCover.ConsoleRunner.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Merge
{
  internal class MergeParamsBagParser : IParametersParser<MergeParams>
  {
    private const string SourceArgumentName = "Source";
    private const string TempDirArgumentName = "TempDir";
    private const string MergeTypeArgumentName = "MergeType";
    private const string OutputArgumentName = "Output";

    public void Parse(IParametersBag bag, MergeParams parameters)
    {
      BagParamsParserUtil.AddMultipleStringValuesIfExist(parameters.Source, bag, SourceArgumentName);
      BagParamsParserUtil.SetStringValueIfExists(parameters.TempDir, bag, TempDirArgumentName);
      BagParamsParserUtil.SetStringValueIfExists(parameters.Output, bag, OutputArgumentName);
      BagParamsParserUtil.SetStringValueIfExists(parameters.MergeType, bag, MergeTypeArgumentName);
    }
  }
}
