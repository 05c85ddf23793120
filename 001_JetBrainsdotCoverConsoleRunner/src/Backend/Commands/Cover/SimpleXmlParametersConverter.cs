/*
 * Flattens an XML node into a semicolon-separated string, built from its child elements that carry
 * one given name.
 */
using System.Collections.Generic;
using System.Xml;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal class SimpleXmlParametersConverter : IXmlParametersConverter
  {
    private readonly string myEntryParameterName;

    public SimpleXmlParametersConverter(IEnumerable<string> targetNodeNames, string entryParameterName)
    {
      myEntryParameterName = entryParameterName;
      TargetNodeNames = targetNodeNames;
    }

    #region IXmlParametersConverter Members

    public IEnumerable<string> TargetNodeNames { get; private set; }

    public string Convert(XmlNode node)
    {
      var entries = new List<string>();
      foreach (XmlNode childNode in node.ChildNodes)
      {
        // Only element children count, and the name match ignores case. Text and comment nodes are
        // skipped.
        if (childNode.NodeType == XmlNodeType.Element
            && string.Equals(childNode.Name, myEntryParameterName, System.StringComparison.InvariantCultureIgnoreCase))
        {
          string entry = childNode.InnerText.Trim();
          // Blank entries are dropped. For example, "<ScopeEntry> a
          // </ScopeEntry><ScopeEntry/><ScopeEntry>b</ScopeEntry>" gives "a;b". A node with no
          // matching children gives an empty string.
          if (!string.IsNullOrEmpty(entry))
          {
            entries.Add(entry);
          }
        }
      }
      return string.Join(";", entries.ToArray());
    }

    #endregion
  }
}
