/*
 * Fills ListParams from the bag entries named "Source" and "Output" through BagParamsParserUtil,
 * adding to the source list and setting the single output value.
 */
using JetBrains.dotCover.ConsoleRunner.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.List
{
  internal class ListParamsBagParser : IParametersParser<ListParams>
  {
    private const string SourceArgumentName = "Source";
    private const string OutputArgumentName = "Output";

    public void Parse(IParametersBag bag, ListParams parameters)
    {
      if (bag.ContainsKey(SourceArgumentName))
        BagParamsParserUtil.AddMultipleStringValuesIfExist(parameters.Source, bag, SourceArgumentName);
      BagParamsParserUtil.SetStringValueIfExists(parameters.Output, bag, OutputArgumentName);
    }
  }
}
