/*
 * Builds CoverageFilters from XML whose IncludeFilters and ExcludeFilters children hold
 * FilterEntry elements with optional ModuleMask, ClassMask and FunctionMask children. Element
 * names are matched exactly and other nodes are ignored. A list that is missing from the XML stays
 * null.
 */
using System.Linq;
using System.Xml;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal static class CoverageFiltersXmlParser
  {
    private const string ExcludeFiltersElementName = "ExcludeFilters";
    private const string IncludeFiltersElementName = "IncludeFilters";
    private const string FilterEntryElementName = "FilterEntry";
    private const string ModuleMaskElementName = "ModuleMask";
    private const string ClassMaskElementName = "ClassMask";
    private const string FunctionMaskElementName = "FunctionMask";

    public static CoverageFilters Parse(XmlNode parent)
    {
      var result = new CoverageFilters();
      foreach (XmlNode node in parent.ChildNodes)
      {
        // When a list element appears more than once, the last one replaces the earlier array
        // instead of adding to it.
        if (node.Name == IncludeFiltersElementName)
          result.IncludeFilters = ParseFilters(node);
        else if (node.Name == ExcludeFiltersElementName)
          result.ExcludeFilters = ParseFilters(node);
      }
      return result;
    }

    private static CoverageFilterEntry[] ParseFilters(XmlNode parent)
    {
      return parent.ChildNodes
        .Cast<XmlNode>()
        .Where(node => node.Name == FilterEntryElementName)
        .Select(node => ParseFilterEntry(node))
        .ToArray();
    }

    private static CoverageFilterEntry ParseFilterEntry(XmlNode parent)
    {
      var entry = new CoverageFilterEntry();
      foreach (XmlNode node in parent.ChildNodes)
      {
        // Mask text is taken untrimmed. An absent mask keeps the entry's "*" default, while an
        // empty element sets an empty mask.
        if (node.Name == ModuleMaskElementName)
          entry.ModuleMask = node.InnerText;
        else if (node.Name == ClassMaskElementName)
          entry.ClassMask = node.InnerText;
        else if (node.Name == FunctionMaskElementName)
          entry.FunctionMask = node.InnerText;
      }
      return entry;
    }
  }
}
