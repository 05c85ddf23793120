/*
 * Reads the "Filters" parameter from the bag and merges every supplied value into one
 * CoverageFilterSet. String values go through CoverageFiltersStringParser and XML values through
 * CoverageFiltersXmlParser. Each result is appended to shared include and exclude lists, so the
 * filters from every value the bag hands over accumulate instead of replacing one another.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Core;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class CoverageFiltersParameter : KeyedParameterBase<CoverageFilterSet>
  {
    public CoverageFiltersParameter([NotNull] IParametersBag bag) : base(bag, TryGetValue, "Filters")
    {
    }

    [NotNull]
    private static Maybe<CoverageFilterSet> TryGetValue([NotNull] IParametersBagEntry bagEntry)
    {
      var includeFilters = new List<CoverageFilter>();
      var excludeFilters = new List<CoverageFilter>();

      bagEntry.HandleValues(
        (key, stringValue) => AddFilters(CoverageFiltersStringParser.Parse(stringValue)),
        (key, xmlValue) => AddFilters(CoverageFiltersXmlParser.Parse(xmlValue)));

      // A value is always returned, even when both lists are empty; the third constructor argument
      // is passed as null.
      return new Maybe<CoverageFilterSet>(new CoverageFilterSet(includeFilters, excludeFilters, null));

      void AddFilters(CoverageFilters filters)
      {
        if (filters.IncludeFilters != null)
          includeFilters.AddRange(ConvertFilters(filters.IncludeFilters));

        if (filters.ExcludeFilters != null)
          excludeFilters.AddRange(ConvertFilters(filters.ExcludeFilters));
      }
    }

    /// <summary>
    /// Each entry keeps its module, class and function masks, while the second mask argument is
    /// fixed to "*" and the final flag to true.
    /// </summary>
    private static IEnumerable<CoverageFilter> ConvertFilters([NotNull] IEnumerable<CoverageFilterEntry> source)
      => source.Select(f => new CoverageFilter(f.ModuleMask, "*", f.ClassMask, f.FunctionMask, true));
  }
}
