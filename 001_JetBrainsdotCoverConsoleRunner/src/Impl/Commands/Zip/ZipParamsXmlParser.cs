/*
 * Reads zip settings from the XML file named under ZipXml, if that key is present. Each root child
 * named Source or SourceDescriptor sets the source, Output or OutputSnapshot sets the output, and
 * other elements are ignored.
 */
using System.Linq;
using System.Xml;
using JetBrains.dotCover.ConsoleRunner.Impl.Parameters;
using JetBrains.dotCover.ConsoleRunner.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Zip
{
  internal class ZipParamsXmlParser : IParametersParser<ZipParams>
  {
    public const string ZipXmlArgumentName = "ZipXml";

    private static readonly string[] SourceElementNames = {"Source", "SourceDescriptor"};
    private static readonly string[] OutputElementNames = { "Output", "OutputSnapshot" };

    #region IParametersParser Members

    public void Parse(IParametersBag bag, ZipParams parameters)
    {
      if (!bag.ContainsKey(ZipXmlArgumentName)) return;

      var root = XmlParamsParserUtil.LoadXml(bag.GetValue(ZipXmlArgumentName));
      // Children are applied in document order, so when both Source and SourceDescriptor are
      // present, the later one wins.
      foreach (XmlNode node in root.ChildNodes)
      {
        if (SourceElementNames.Contains(node.Name))
          XmlParamsParserUtil.SetStringValue(parameters.Source, node);
        else if (OutputElementNames.Contains(node.Name))
          XmlParamsParserUtil.SetStringValue(parameters.Output, node);
      }
    }

    #endregion
  }
}
