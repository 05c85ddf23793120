/*
 * Reads list settings from an XML fragment stored in the bag under "ListXml". Each direct child
 * element is matched by name: "Source" or "SourceDescriptors" adds source values, "Output" or
 * "OutputFile" sets the output, and any other element is ignored.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JetBrains.dotCover.ConsoleRunner.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.List
{
  internal class ListParamsXmlParser : IParametersParser<ListParams>
  {
    public const string ListXmlArgumentName = "ListXml";

    private static readonly IEnumerable<string> SourceElementNames = new[] {"Source", "SourceDescriptors"};
    private static readonly IEnumerable<string> OutputElementNames = new[] { "Output", "OutputFile" };

    public void Parse(IParametersBag bag, ListParams parameters)
    {
      // Without a ListXml entry the parameters are left unchanged.
      if (!bag.ContainsKey(ListXmlArgumentName))
        return;

      var listParamsNode = XmlParamsParserUtil.LoadXml(bag.GetValue(ListXmlArgumentName));
      foreach (XmlNode node in listParamsNode.ChildNodes)
      {
        if (SourceElementNames.Contains(node.Name))
          XmlParamsParserUtil.AddMultipleStringValues(parameters.Source, node);
        else if (OutputElementNames.Contains(node.Name))
          XmlParamsParserUtil.SetStringValue(parameters.Output, node);
      }
    }
  }
}
