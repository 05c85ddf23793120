/*
 * Collects process masks from XML into a ProcessFilterSet. For each given node, its IncludeFilters
 * and ExcludeFilters child elements are read by ParseFilters. Names match case-insensitively, and
 * masks from several nodes or repeated sections are appended rather than replaced.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using JetBrains.Annotations;
using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal static class ProcessFiltersXmlConverter
  {
    private const string IncludeFiltersTag = "IncludeFilters";
    private const string ExcludeFiltersTag = "ExcludeFilters";
    private const string FilterTag = "ProcessMask";

    [NotNull]
    public static ProcessFilterSet Convert([NotNull] IEnumerable<XmlNode> nodes)
    {
      var includeStrings = new List<string>();
      var excludeStrings = new List<string>();

      foreach (XmlNode node in nodes)
      {
        foreach (XmlNode childNode in node.ChildNodes)
        {
          // Only elements count; text, comments and other node types are skipped.
          if (childNode.NodeType != XmlNodeType.Element)
            continue;

          if (string.Equals(childNode.Name, IncludeFiltersTag, StringComparison.InvariantCultureIgnoreCase))
          {
            includeStrings.AddRange(ParseFilters(childNode));
            continue;
          }

          if (string.Equals(childNode.Name, ExcludeFiltersTag, StringComparison.InvariantCultureIgnoreCase))
          {
            excludeStrings.AddRange(ParseFilters(childNode));
          }
        }
      }

      // Empty lists are passed when no sections are found.
      return new ProcessFilterSet(includeStrings, excludeStrings);
    }

    [NotNull, ItemNotNull]
    private static IEnumerable<string> ParseFilters([NotNull] XmlNode node)
    {
      var result = new List<string>();

      foreach (XmlNode childNode in node.ChildNodes)
      {
        if ((childNode.NodeType != XmlNodeType.Element) || !string.Equals(childNode.Name, FilterTag, StringComparison.InvariantCultureIgnoreCase))
          continue;

        // Each ProcessMask element's trimmed text is one mask; blank ones are dropped and document
        // order is kept.
        string text = childNode.InnerText.Trim();
        if (!string.IsNullOrEmpty(text))
          result.Add(text);
      }

      return result;
    }
  }
}
