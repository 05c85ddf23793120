/*
 * Reads process masks from XML whose IncludeFilters and ExcludeFilters elements contain
 * ProcessMask elements and returns them as a ProcessFilterSet. Element names compare
 * case-insensitively, and non-element nodes such as comments and text are skipped. A list element
 * that appears more than once adds to the same list.
 */
using System.Collections.Generic;
using System.Xml;
using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal static class ProcessFiltersXmlParser
  {
    private const string IncludeFiltersTag = "IncludeFilters";
    private const string ExcludeFiltersTag = "ExcludeFilters";
    private const string FilterTag = "ProcessMask";

    public static ProcessFilterSet Parse(XmlNode value)
    {
      var includeFilters = new List<string>();
      var excludeFilters = new List<string>();

      foreach (XmlNode node in value.ChildNodes)
      {
        if (node.NodeType != XmlNodeType.Element)
          continue;

        if (string.Equals(node.Name, IncludeFiltersTag, System.StringComparison.InvariantCultureIgnoreCase))
          includeFilters.AddRange(ParseFilters(node));
        else if (string.Equals(node.Name, ExcludeFiltersTag, System.StringComparison.InvariantCultureIgnoreCase))
          excludeFilters.AddRange(ParseFilters(node));
      }

      return new ProcessFilterSet(includeFilters, excludeFilters);
    }

    private static IEnumerable<string> ParseFilters(XmlNode node)
    {
      var result = new List<string>();

      foreach (XmlNode filterNode in node.ChildNodes)
      {
        if (filterNode.NodeType != XmlNodeType.Element)
          continue;
        if (!string.Equals(filterNode.Name, FilterTag, System.StringComparison.InvariantCultureIgnoreCase))
          continue;

        // Mask text is trimmed and blank masks are dropped, so surrounding whitespace never
        // reaches the filter.
        var filter = filterNode.InnerText.Trim();
        if (!string.IsNullOrEmpty(filter))
          result.Add(filter);
      }

      return result;
    }
  }
}
