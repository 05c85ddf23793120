/*
 * Reads the "ProcessFilters" parameter into one ProcessFilterSet of process masks. Each string
 * value is parsed by ProcessFiltersStringParser and each XML value by ProcessFiltersXmlParser.
 * Both append into shared include and exclude lists, so masks from every value accumulate.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Core;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class ProcessFiltersParameter : KeyedParameterBase<ProcessFilterSet>
  {
    public ProcessFiltersParameter([NotNull] IParametersBag bag) : base(bag, TryGetValue, "ProcessFilters")
    {
    }

    [NotNull]
    private static Maybe<ProcessFilterSet> TryGetValue([NotNull] IParametersBagEntry bagEntry)
    {
      var includeFilters = new List<string>();
      var excludeFilters = new List<string>();

      bagEntry.HandleValues(
        (key, stringValue) => AddFilters(ProcessFiltersStringParser.Parse(stringValue)),
        (key, xmlValue) => AddFilters(ProcessFiltersXmlParser.Parse(xmlValue)));

      // A value is returned even when both lists are empty, so this reader never reports the
      // parameter as absent.
      return new Maybe<ProcessFilterSet>(new ProcessFilterSet(includeFilters, excludeFilters));

      void AddFilters(ProcessFilterSet filters)
      {
        if (filters.IncludeFilters != null)
          includeFilters.AddRange(filters.IncludeFilters);

        if (filters.ExcludeFilters != null)
          excludeFilters.AddRange(filters.ExcludeFilters);
      }
    }
  }
}
