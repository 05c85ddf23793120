using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Merge
{
  /// <summary>
  /// Accepts either "string" child elements or plain text inside the source node.
  /// </summary>
  internal class SourceXmlConverter : IXmlParametersConverter
  {
    private const string AcceptableNodeName = "string";

    #region IXmlParametersConverter Members

    /// <summary>
    /// Returned simple nodes' names used for building
    /// the simplified string version.
    /// </summary>
    public IEnumerable<string> TargetNodeNames
    {
      get { return MergeCommand.SourceParameterNames; }
    }

    /// <summary>
    /// Return a string consisting of simple nodes' values.
    /// </summary>
    /// <param name="node">Node to convert.</param>
    public string Convert(XmlNode node)
    {
      var entries = new List<string>();
      var lines = new List<string>();
      foreach (XmlNode childNode in node.ChildNodes)
      {
        // Text nodes are collected too, so a node holding only text still yields a value.
        if (childNode.NodeType == XmlNodeType.Text)
        {
          lines.Add(childNode.InnerText.Trim());
        }

        if (childNode.NodeType == XmlNodeType.Element
            && string.Equals(childNode.Name, AcceptableNodeName, System.StringComparison.InvariantCultureIgnoreCase))
        {
          entries.Add(childNode.InnerText.Trim());
        }
      }

      // String children take priority and the loose text is then ignored; without them the text
      // parts are joined with nothing between.
      if (!entries.Any())
      {
        return string.Join("", lines.ToArray());
      }
      return string.Join(";", entries.ToArray());
    }

    #endregion
  }
}
