/*
 * Parses a ';'-separated list of process masks, each prefixed "+:" for include or "-:" for
 * exclude, into a ProcessFilterSet.
 */
using System;
using System.Collections.Generic;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal static class ProcessFiltersStringParser
  {
    private const string IncludePrefix = "+:";
    private const string ExcludePrefix = "-:";
    private const char FiltersSeparator = ';';


    public static ProcessFilterSet Parse(string value)
    {
      // Empty entries are dropped, so trailing or doubled ';' are tolerated, and an empty string
      // gives two empty lists.
      var filters = value.Split(new[] {FiltersSeparator}, StringSplitOptions.RemoveEmptyEntries);
      var includeFilters = new List<string>();
      var excludeFilters = new List<string>();

      foreach (var filter in filters)
      {
        if (filter.Length < 3)
          throw new FormatException("Process filter is too short: " + filter);

        // Example: "+:a.exe;-:b*" includes "a.exe" and excludes "b*", while a bare "+:" is
        // rejected as too short.
        var pureFilter = filter.Substring(2);

        if (filter.StartsWith(IncludePrefix))
          includeFilters.Add(pureFilter);
        else if (filter.StartsWith(ExcludePrefix))
          excludeFilters.Add(pureFilter);
        else
          throw new FormatException("Invalid process filter prefix: " + filter);
      }
      return new ProcessFilterSet(includeFilters, excludeFilters);
    }
  }
}
