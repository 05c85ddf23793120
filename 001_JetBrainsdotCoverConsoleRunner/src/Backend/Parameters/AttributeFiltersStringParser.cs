/*
 * Parses a semicolon-separated list of [Module]ClassMask filters into AttributeFilters, and writes
 * such a list back as semicolon-joined class masks. The module part is only checked for bracket
 * syntax. A non-wildcard module is logged and ignored, and an entry that is then left with only a
 * wildcard class mask is dropped. Syntax errors surface as FormatException.
 */
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal static class AttributeFiltersStringParser
  {
    /// <summary>
    /// Parses command line string to the <see cref="AttributeFilters"/> configuration object.
    /// </summary>
    /// <param name="source">Command line string</param>
    /// <returns>Attribute filters configuration object</returns>
    /// <exception cref="System.FormatException">Syntax errors</exception>
    public static AttributeFilters Parse(string source)
    {
      // RemoveEmptyEntries means "" or ";;" gives no entries and fails below, while "A;;B" yields
      // two filters.
      var filters = source.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
      if (filters.Count == 0)
        throw new System.FormatException("Empty parameters list for attribute filters");

      // Select passes each element's index, so filter numbers in error messages are zero-based
      // positions after empty entries are removed. Dropped entries come back as null and are
      // removed by WhereNotNull.
      return new AttributeFilters
      {
        Filters = filters
          .Select(ProcessFilterString)
          .WhereNotNull()
          .ToArray()
      };
    }

    // parse a string like [Module]ClassMask
    private static AttributeFilterEntry ProcessFilterString(string filter, int filterIndex)
    {
      // -1 marks a bracket that has not been seen; since '[' is accepted only at index 0, the
      // opening position is either -1 or 0.
      var moduleOpeningBracket = -1;
      var moduleClosingBracket = -1;

      for (var i = 0; i < filter.Length; i++)
      {
        var c = filter[i];
        switch (c)
        {
          case '[':
            if (i != 0)
              throw new System.FormatException($"Syntax error in attribute filter {filterIndex} at position {i}: opening bracket can be placed only at the start of the filter");
            moduleOpeningBracket = 0;
            break;
          case ']':
          {
            if (moduleOpeningBracket == -1)
            {
              throw new System.FormatException($"Syntax error in attribute filter {filterIndex} at position {i}: corresponding opening bracket not found");
            }

            if (moduleClosingBracket != -1)
            {
              throw new System.FormatException($"Syntax error in attribute filter {filterIndex} at position {i}: more than one closing brackets found");
            }

            moduleClosingBracket = i;
            break;
          }
          // Without brackets the closing position is -1, so this rejects a leading dot. In "[M].X"
          // the closing bracket is at 2 and the dot at 3 fails.
          case '.' when i == moduleClosingBracket + 1:
            throw new System.FormatException($"Syntax error in the attribute filter {filterIndex} at position {i}: type name cannot start with a dot");
        }
      }

      if (moduleOpeningBracket != -1 && moduleClosingBracket == -1)
      {
        throw new System.FormatException($"Syntax error in the attribute filter {filterIndex} at position {filter.Length}: closing bracket is not found");
      }

      var classMask = "*";
      var moduleMask = "*";

      // The class mask is everything after ']', or the whole string when there are no brackets:
      // "[Mod]Foo*" gives "Foo*", while "[Mod]" leaves "*".
      if (filter.Length - (moduleClosingBracket + 1) > 0)
      {
        classMask = filter.Substring(moduleClosingBracket + 1);
      }

      // The module mask lies between the brackets, so "[Mod]" gives "Mod"; "[]" has its closing
      // bracket at 1 and keeps "*".
      if (moduleOpeningBracket != -1 && moduleClosingBracket > 1)
      {
        moduleMask = filter.Substring(1, moduleClosingBracket - 1);
      }

      if (moduleMask.Any(c => c != '*'))
      {
        Logger.GetLogger(typeof(AttributeFiltersStringParser)).Info("Attribute filter's 'module' parameter is obsolete and will be ignored ({0})", moduleMask);
        // "[Mod]" alone ends here as null and is filtered out, whereas "[Mod]Foo" keeps "Foo".
        if (classMask.All(c => c == '*'))
          return null;
      }

      return new AttributeFilterEntry { ClassMask = classMask };
    }

    /// <summary>
    /// Serialize attribute filters configuration to the command line format.
    /// </summary>
    /// <param name="filters">Configuration of codeCoverage attribute filters.</param>
    /// <returns>Command line format of codeCoverage attribute filters</returns>
    [NotNull]
    public static string Serialize([NotNull] AttributeFilters filters)
    {
      if (filters == null)
        throw new System.ArgumentNullException(nameof(filters));

      // Only class masks are written, with ';' between entries, so module parts are not
      // reproduced; an empty Filters array produces an empty string.
      var result = new System.Text.StringBuilder();
      foreach (var attributeFilter in filters.Filters)
      {
        result.Append(attributeFilter.ClassMask);

        if (attributeFilter != filters.Filters.Last())
          result.Append(";");
      }

      return result.ToString();
    }
  }
}
