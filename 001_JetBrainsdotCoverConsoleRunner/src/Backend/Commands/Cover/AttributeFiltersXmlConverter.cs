/*
 * Converts an attribute-filters XML node into the string form used on the command line. It parses
 * the node into filters and serializes them back with the string parser.
 */
using System.Collections.Generic;
using System.Xml;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal class AttributeFiltersXmlConverter : IXmlParametersConverter
  {
    #region IXmlParametersConverter Members

    public IEnumerable<string> TargetNodeNames
    {
      get { return CoverCommand.AttributeFiltersParameterNames; }
    }

    public string Convert(XmlNode node)
    {
      return AttributeFiltersStringParser.Serialize(AttributeFiltersXmlParser.Parse(node));
    }

    #endregion
  }
}
