/*
 * Adds every source value found in the bag under either "DeleteSource" or "Source" to the delete
 * parameters' source list.
 */
using JetBrains.dotCover.ConsoleRunner.Parameters;


namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Delete
{
  internal class DeleteParamsBagParser : IParametersParser<DeleteParams>
  {
    public const string UniqueSourceArgumentName = "DeleteSource";
    private const string SourceArgumentName = "Source";

    public void Parse(IParametersBag bag, DeleteParams parameters)
    {
      BagParamsParserUtil.AddMultipleStringValuesIfExist(parameters.Source, bag,
                                                         UniqueSourceArgumentName, SourceArgumentName);
    }
  }
}
