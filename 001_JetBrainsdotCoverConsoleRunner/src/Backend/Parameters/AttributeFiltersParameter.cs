/*
 * Builds the attribute filter set from the "AttributeFilters" entry. Command-line strings go
 * through AttributeFiltersStringParser and XML values through AttributeFiltersXmlParser, and the
 * class masks from every value are appended to one list. TryGetValue always returns a value, even
 * when that list is empty.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Core;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class AttributeFiltersParameter : KeyedParameterBase<AttributeFilterSet>
  {
    public AttributeFiltersParameter(IParametersBag bag)
      : base(bag, TryGetValue, "AttributeFilters")
    {
    }

    private static Maybe<AttributeFilterSet> TryGetValue(IParametersBagEntry bagEntry)
    {
      var excludeFilters = new List<AttributeFilter>();

      bagEntry.HandleValues(
        commandLineValueHandler: (key, stringValue) =>
          {
            var filters = AttributeFiltersStringParser.Parse(stringValue);
            excludeFilters.AddRange(ConvertFilters(filters.Filters));
          },
        xmlValueHandler: (key, xmlValue) =>
          {
            var filters = AttributeFiltersXmlParser.Parse(xmlValue);
            excludeFilters.AddRange(ConvertFilters(filters.Filters));
          });

      return new Maybe<AttributeFilterSet>(new AttributeFilterSet(excludeFilters));
    }

    private static IEnumerable<AttributeFilter> ConvertFilters(IEnumerable<AttributeFilterEntry> filters)
    {
      // Each entry's class mask becomes an AttributeFilter with the flag set to true; the entry
      // carries no module mask to pass on.
      return filters.Select(f => new AttributeFilter(f.ClassMask, true));
    }
  }
}
