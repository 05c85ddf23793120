/*
 * Reads coverage filters from XML: the IncludeFilters and ExcludeFilters children of the given
 * node each become an array with one CoverageFilterEntry per FilterEntry child. Element names are
 * compared case-sensitively, and unknown children are ignored at every level.
 */
using System;
using System.Linq;
using System.Xml;
using JetBrains.Annotations;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal static class CoverageFiltersXmlParser
  {
    private const String ExcludeFiltersElementName = "ExcludeFilters";
    private const String IncludeFiltersElementName = "IncludeFilters";
    private const String FilterEntryElementName = "FilterEntry";
    private const String ModuleMaskElementName = "ModuleMask";
    private const String ClassMaskElementName = "ClassMask";
    private const String FunctionMaskElementName = "FunctionMask";

    [NotNull]
    public static CoverageFilters Parse([NotNull] XmlNode parent)
    {
      var result = new CoverageFilters();

      foreach (XmlNode child in parent.ChildNodes)
      {
        // A repeated IncludeFilters or ExcludeFilters element replaces the earlier array; a
        // missing one leaves the property null.
        if (child.Name == IncludeFiltersElementName)
        {
          result.IncludeFilters = ParseFilters(child);
          continue;
        }

        if (child.Name == ExcludeFiltersElementName)
        {
          result.ExcludeFilters = ParseFilters(child);
        }
      }

      return result;
    }

    private static CoverageFilterEntry[] ParseFilters([NotNull] XmlNode parent)
    {
      return parent.ChildNodes.Cast<XmlNode>()
        .Where(node => node.Name == FilterEntryElementName)
        .Select(node => ParseFilterEntry(node))
        .ToArray();
    }

    [NotNull]
    private static CoverageFilterEntry ParseFilterEntry([NotNull] XmlNode parent)
    {
      // Masks without a matching child keep the constructor's "*"; text is taken untrimmed, so
      // whitespace around a mask is kept, and an empty element sets an empty mask.
      var result = new CoverageFilterEntry();

      foreach (XmlNode node in parent.ChildNodes)
      {
        if (node.Name == ModuleMaskElementName)
        {
          result.ModuleMask = node.InnerText;
          continue;
        }

        if (node.Name == ClassMaskElementName)
        {
          result.ClassMask = node.InnerText;
          continue;
        }

        if (node.Name == FunctionMaskElementName)
        {
          result.FunctionMask = node.InnerText;
        }
      }

      return result;
    }
  }
}
