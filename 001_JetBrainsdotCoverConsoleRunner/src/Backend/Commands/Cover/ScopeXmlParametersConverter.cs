/*
 * Returns the trimmed, non-blank texts of the node's ScopeEntry child elements in document order,
 * matching the element name case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using JetBrains.Annotations;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal sealed class ScopeXmlParametersConverter
  {
    private readonly String myEntryParameterName = "ScopeEntry";

    [NotNull]
    public IEnumerable<String> Convert([NotNull] XmlNode node)
    {
      var result = new List<String>();

      foreach (XmlNode element in node.ChildNodes)
      {
        // Text and comment nodes are skipped, so whitespace between entries adds nothing.
        if ((element.NodeType != XmlNodeType.Element) || !String.Equals(element.Name, myEntryParameterName, StringComparison.InvariantCultureIgnoreCase))
          continue;

        // An entry holding only whitespace is dropped rather than added as an empty string.
        String text = element.InnerText.Trim();
        if (!String.IsNullOrEmpty(text))
          result.Add(text);
      }

      return result;
    }
  }
}
