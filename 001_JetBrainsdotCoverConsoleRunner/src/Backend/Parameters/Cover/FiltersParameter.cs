/*
 * Builds the coverage filter set and the attribute filter set for a cover command. The constructor
 * reads the DisableDefaultFilters flag, then consumes the "Filters" and "AttributeFilters"
 * entries. Each entry may carry string values or XML nodes, which go to the matching parser and
 * are converted into the workspace filter types. Initialize merges these user filters with the
 * default exclude filters from the IDefaultFiltersProvider component unless defaults are disabled,
 * and makes sure there is at least one include filter. The results are exposed through the two
 * properties.
 */
#region

using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Standard;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.Util;
using AttributeFilter = JetBrains.dotCover.Workspace.Contract.Filtering.AttributeFilter;

#endregion

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Cover
{
  internal class FiltersParameter
  {
    private readonly BoolParameter myDisableDefaultFilters;

    public FiltersParameter(CommandExecutionContext context, IParametersBag bag)
    {
      myDisableDefaultFilters = new BoolParameter(bag, false, "DisableDefaultFilters");

      // The flag must be assigned before Initialize, because Initialize reads it.
      Initialize(context, GetUserFilters(bag), GetUserAttributeFilters(bag));
    }

    /// <summary>
    /// These arrays hold the bag keys for the two filter entries.
    /// </summary>
    private static readonly IEnumerable<string> ourFiltersParameterNames = new[] {"Filters"};
    private static readonly IEnumerable<string> ourAttributeFiltersParameterNames = new[] {"AttributeFilters"};

    [NotNull]
    private static AttributeFilterSet GetUserAttributeFilters(IParametersBag bag)
    {
      // The entry is null when neither key is present, and the result is then an empty set.
      var entry = bag.TryConsumeKeyed(ourAttributeFiltersParameterNames.AsArray());
      var excludeFilters = new List<AttributeFilter>();

      // Handle takes one callback for string values and one for XML nodes. Both append to the same
      // list, so filters given in either form end up together.
      if (entry != null)
        entry.Handle((key, value) => HandleAttributeFilterStringsValue(value, excludeFilters), (key, value) => HandleAttributeFilterXmlValue(value, excludeFilters));

      return new AttributeFilterSet(excludeFilters);
    }

    private static void HandleAttributeFilterStringsValue(string value, List<AttributeFilter> excludeFilters)
    {
      AddAttributeFilters(AttributeFiltersStringParser.Parse(value), excludeFilters);
    }

    private static void HandleAttributeFilterXmlValue(XmlNode node, List<AttributeFilter> excludeFilters)
    {
      AddAttributeFilters(AttributeFiltersXmlParser.Parse(node), excludeFilters);
    }

    private static void AddAttributeFilters(AttributeFilters filters, List<AttributeFilter> excludeFilters)
    {
      // Attribute filters only ever become exclude filters. There is no include list for them.
      excludeFilters.AddRange(ConvertAttributeFilters(filters.Filters));
    }

    /// <summary>
    /// Works like GetUserAttributeFilters, but keeps separate include and exclude lists.
    /// </summary>
    [NotNull]
    private static CoverageFilterSet GetUserFilters(IParametersBag bag)
    {
      var entry = bag.TryConsumeKeyed(ourFiltersParameterNames.AsArray());

      var includeFilters = new List<CoverageFilter>();
      var excludeFilters = new List<CoverageFilter>();

      if (entry != null)
        entry.Handle((key, value) => HandleCoverageFilterStringsValue(value, includeFilters, excludeFilters), (key, value) => HandleCoverageFilterXmlValue(value, includeFilters, excludeFilters));

      return new CoverageFilterSet(includeFilters, excludeFilters);
    }

    private static void HandleCoverageFilterStringsValue(string value, List<CoverageFilter> includeFilters, List<CoverageFilter> excludeFilters)
    {
      AddCoverageFilters(CoverageFiltersStringParser.Parse(value), includeFilters, excludeFilters);
    }

    private static void HandleCoverageFilterXmlValue(XmlNode node, List<CoverageFilter> includeFilters, List<CoverageFilter> excludeFilters)
    {
      AddCoverageFilters(CoverageFiltersXmlParser.Parse(node), includeFilters, excludeFilters);
    }

    private static void AddCoverageFilters(CoverageFilters filters, List<CoverageFilter> includeFilters, List<CoverageFilter> excludeFilters)
    {
      // A parser may return null for either list, and a null list is skipped.
      if (filters.IncludeFilters != null)
        includeFilters.AddRange(ConvertFilters(filters.IncludeFilters));

      if (filters.ExcludeFilters != null)
        excludeFilters.AddRange(ConvertFilters(filters.ExcludeFilters));
    }

    /// <summary>
    /// Both sets are guarded against null before their filters are copied into lists, so defaults
    /// can be added without changing the user sets.
    /// </summary>
    private void Initialize(CommandExecutionContext context, [NotNull] CoverageFilterSet userFilters, [NotNull] AttributeFilterSet userAttributeFilters)
    {
      if (userFilters == null)
        throw new System.ArgumentNullException(nameof(userFilters));
      if (userAttributeFilters == null)
        throw new System.ArgumentNullException(nameof(userAttributeFilters));

      var includeFilters = userFilters.IncludeFilters.ToList();
      var excludeFilters = userFilters.ExcludeFilters.ToList();
      var excludeAttributeFilters = userAttributeFilters.ExcludeFilters.ToList();

      // Defaults only add exclude filters, whether coverage or attribute, and never add include
      // filters.
      if (!myDisableDefaultFilters.Value)
      {
        var filtersProvider = context.ComponentContainer.GetComponent<JetBrains.dotCover.Core.Filtering.Model.Interface.IDefaultFiltersProvider>();
        var defaultCoverageFilters = filtersProvider.GetCoverageFilters();
        excludeFilters.AddRange(defaultCoverageFilters.ExcludeFilters);

        var defaultAttributeFilters = filtersProvider.GetAttributeFilters();
        excludeAttributeFilters.AddRange(defaultAttributeFilters.ExcludeFilters);
      }

      // With no user include filter, one default-constructed CoverageFilter is added, so the
      // resulting set always holds at least one include filter.
      if (includeFilters.IsEmpty())
        includeFilters.Add(new CoverageFilter());

      CoverageFilters = new CoverageFilterSet(includeFilters, excludeFilters);
      AttributeFilters = new AttributeFilterSet(excludeAttributeFilters);
    }

    /// <summary>
    /// Both properties are assigned once, in Initialize, during construction.
    /// </summary>
    public CoverageFilterSet CoverageFilters { get; private set; }
    public AttributeFilterSet AttributeFilters { get; private set; }

    private static IEnumerable<CoverageFilter> ConvertFilters([NotNull] IEnumerable<CoverageFilterEntry> source)
    {
      if (source == null)
        throw new System.ArgumentNullException(nameof(source));

      // Each entry becomes a CoverageFilter built from its module mask, a fixed "*" in the second
      // position, its class and function masks, and true. ToArray runs the conversion right away.
      return source.Select(f => new CoverageFilter(f.ModuleMask, "*", f.ClassMask, f.FunctionMask, true)).ToArray();
    }

    private static IEnumerable<AttributeFilter> ConvertAttributeFilters([NotNull] IEnumerable<AttributeFilterEntry> filters)
    {
      if (filters == null)
        throw new System.ArgumentNullException(nameof(filters));

      // Unlike ConvertFilters, this returns a lazy sequence, which AddRange in AddAttributeFilters
      // enumerates.
      return filters.Select(f => new AttributeFilter(f.ClassMask, true));
    }
  }
}
