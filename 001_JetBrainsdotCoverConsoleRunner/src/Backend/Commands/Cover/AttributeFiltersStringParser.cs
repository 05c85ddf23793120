/*
 * Turns a semicolon-separated attribute filter string into AttributeFilters and back. Parse splits
 * the string and sends each piece through ProcessFilterString, which checks the bracket syntax and
 * keeps one class mask per piece. An optional bracketed module part is only logged and then
 * dropped. A piece that names a module but leaves the class mask all stars yields no entry.
 * Serialize writes the class masks alone, so module parts never survive a round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal static class AttributeFiltersStringParser
  {
    public static AttributeFilters Parse([NotNull] String source)
    {
      // Empty pieces are dropped first, so "A;;B;" gives two filters and ";;" gives none, which is
      // rejected below.
      List<string> filters = source.Split(';').Where(s => !string.IsNullOrEmpty(s)).ToList();
      if (filters.Count == 0)
      {
        throw new ParsingException("Emtpy parameters list for attribute filters");
      }

      // This Select overload passes each piece's zero-based index among the non-empty pieces,
      // which is used only in error messages; WhereNotNull removes the pieces that yielded no
      // entry.
      return new AttributeFilters
             {
               Filters = filters.Select(ProcessFilterString).WhereNotNull().ToArray()
             };
    }

    [CanBeNull]
    private static AttributeFilterEntry ProcessFilterString([NotNull] String filter, Int32 filterIndex)
    {
      Int32 openingBracket = -1;
      Int32 closingBracket = -1;

      for (Int32 i = 0; i < filter.Length; i++)
      {
        if (filter[i] == '[')
        {
          if (i != 0)
          {
            throw new ParsingException(
              "Syntax error in attribute filter {0} at position {1} - Opening bracket can be placed only at the start of the filter",
              filterIndex, i);
          }

          openingBracket = 0;
          continue;
        }

        if (filter[i] == ']')
        {
          if (openingBracket == -1)
          {
            throw new ParsingException(
              "Syntax error in attribute in attribute filter {0} at position {1} - corresponding opening bracket not found",
              filterIndex, i);
          }

          if (closingBracket != -1)
          {
            throw new ParsingException(
              "Syntax error in attribute in attribute filter {0} at position {1} - more than one closing brackets found",
              filterIndex, i);
          }

          closingBracket = i;
          continue;
        }

        // While no ']' has been seen, closingBracket is -1, so this check also rejects a dot at
        // position 0.
        if (filter[i] == '.' && i == closingBracket + 1)
        {
          throw new ParsingException(
            "Syntax error in attribute filter {0} at position {1} - type name can not start with a dot",
            filterIndex, i);
        }
      }

      if (openingBracket != -1 && closingBracket == -1)
      {
        throw new ParsingException(
          "Syntax error in attribute filter {0} at position {1} - closing bracket not found",
          filterIndex, filter.Length);
      }

      String classMask = "*";
      String moduleMask = "*";

      // Without brackets, closingBracket is -1 and the whole piece becomes the class mask; for
      // "[m]A" the mask is "A".
      if (filter.Length - (closingBracket + 1) > 0)
      {
        classMask = filter.Substring(closingBracket + 1);
      }

      // For "[m]A" closingBracket is 2, giving module mask "m"; "[]A" has closingBracket 1 and
      // keeps "*".
      if (openingBracket != -1 && closingBracket > 1)
      {
        moduleMask = filter.Substring(1, closingBracket - 1);
      }

      if (moduleMask.Any(c => c != '*'))
      {
        Logger.GetLogger(typeof(AttributeFiltersStringParser)).Info(
          "Attribute filter's 'module' parameter is obsolete and will be ignored ({0})", moduleMask);
        // A filter that names only a module, such as "[m]" or "[m]*", leaves nothing to match and
        // is dropped.
        if (classMask.All(c => c == '*'))
        {
          return null;
        }
      }

      return new AttributeFilterEntry
             {
               ClassMask = classMask
             };
    }

    [NotNull]
    public static String Serialize([NotNull] AttributeFilters filters)
    {
      if (filters == null)
        throw new ArgumentNullException(nameof(filters));

      StringBuilder result = new StringBuilder();

      foreach (AttributeFilterEntry filter in filters.Filters)
      {
        result.Append(filter.ClassMask);

        // Separators go between entries only, so masks A and B give "A;B".
        if (filter != filters.Filters.Last())
        {
          result.Append(";");
        }
      }

      return result.ToString();
    }
  }
}
