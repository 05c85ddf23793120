/*
 * Reads delete sources from the XML file named by the "DeleteXml" bag key and does nothing when
 * that key is absent.
 */
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using JetBrains.dotCover.ConsoleRunner.Parameters;


namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Delete
{
  internal class DeleteParamsXmlParser : IParametersParser<DeleteParams>
  {
    public const string DeleteXmlArgumentName = "DeleteXml";

    private static readonly IEnumerable<string> SourceElementNames = new[]{"Source", "SourceDescriptors"};

    public void Parse(IParametersBag bag, DeleteParams parameters)
    {
      if (!bag.ContainsKey(DeleteXmlArgumentName))
      {
        return;
      }
      XmlNode node = XmlParamsParserUtil.LoadXml(bag.GetValue(DeleteXmlArgumentName));

      foreach (XmlNode childNode in node.ChildNodes)
      {
        // Both "Source" and "SourceDescriptors" elements add to the same list, so they can be
        // mixed and repeated.
        if (SourceElementNames.Contains(childNode.Name))
        {
          XmlParamsParserUtil.AddMultipleStringValues(parameters.Source, childNode);
        }
      }
    }
  }
}
