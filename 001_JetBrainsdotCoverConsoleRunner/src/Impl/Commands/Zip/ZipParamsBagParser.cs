/*
 * Copies the Source and Output bag entries into the zip parameters through a shared helper; with
 * ParametersBag the key match ignores letter case.
 */
using JetBrains.dotCover.ConsoleRunner.Parameters;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Zip
{
  internal class ZipParamsBagParser : IParametersParser<ZipParams>
  {
    private const string SourceArgumentName = "Source";
    private const string OutputArgumentName = "Output";

    #region IParametersParser Members

    public void Parse(IParametersBag bag, ZipParams parameters)
    {
      BagParamsParserUtil.SetStringValueIfExists(parameters.Source, bag, SourceArgumentName);
      BagParamsParserUtil.SetStringValueIfExists(parameters.Output, bag, OutputArgumentName);
    }

    #endregion
  }
}
