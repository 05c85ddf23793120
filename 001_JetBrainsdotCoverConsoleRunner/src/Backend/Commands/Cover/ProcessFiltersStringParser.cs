/*
 * Parses process filter strings into a ProcessFilterSet of include and exclude masks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal static class ProcessFiltersStringParser
  {
    private const string IncludePrefix = "+:";
    private const string ExcludePrefix = "-:";
    private const char FiltersSeparator = ';';

    [NotNull]
    public static ProcessFilterSet Parse([NotNull] IEnumerable<string> processFiltersStrings)
    {
      if (processFiltersStrings == null)
        throw new ArgumentNullException(nameof(processFiltersStrings));

      // Each input string may hold several ';'-separated filters, and empty pieces are dropped, so
      // ["+:a.exe;-:b.exe", "+:c;"] gives include a.exe, c and exclude b.exe.
      IEnumerable<string> splitStrings = processFiltersStrings
        .SelectMany(str => str.Split(new[] {FiltersSeparator}, StringSplitOptions.RemoveEmptyEntries));

      var include = new List<string>();
      var exclude = new List<string>();

      foreach (string filter in splitStrings)
      {
        // Three characters is the two-character prefix plus at least one mask character; "+:"
        // alone is rejected.
        if (filter.Length < 3)
          throw new ParsingException("Process filter is too short: {0}", filter);

        // The mask is everything after the first two characters; the prefix itself is checked
        // below.
        string mask = filter.Substring(2);

        if (filter.StartsWith(IncludePrefix))
          include.Add(mask);
        else if (filter.StartsWith(ExcludePrefix))
          exclude.Add(mask);
        else
          throw new ParsingException("Invalid process filter prefix: {0}", filter);
      }

      return new ProcessFilterSet(include, exclude);
    }
  }
}
