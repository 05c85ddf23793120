/*
 * Builds the final coverage and attribute filter sets from the parameter bag once, in the
 * constructor, and later pushes them into a coverage configuration. User include and exclude
 * filters are read first. Unless DisableDefaultFilters is set, exclusions from the shared default
 * provider and from the profiler argument processor are appended. ApplyParameters only copies the
 * stored sets, so calling it more than once sets the same filters again.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Filtering
{
  internal class FilteringParametersProcessor : ICoverageConfigurationParametersProcessor
  {
    public FilteringParametersProcessor(
      [NotNull] CommandExecutionContext context,
      [NotNull] IParametersBag bag,
      [NotNull] IProfilerArgumentProcessor profilerArgumentProcessor)
    {
      var filters = new CoverageFiltersParameter(bag).GetValueSafe();
      var attributeFilters = new AttributeFiltersParameter(bag).GetValueSafe();
      var disableDefaultFilters = new BoolParameter(bag, "DisableDefaultFilters").GetValueSafe(false);

      // A missing filter parameter, or a missing include or exclude part, becomes an empty list,
      // so later appends need no null checks.
      var includeCoverageFilters = filters?.IncludeFilters?.ToList() ?? new List<CoverageFilter>();
      var excludeCoverageFilters = filters?.ExcludeFilters?.ToList() ?? new List<CoverageFilter>();
      var excludeAttributeFilters = attributeFilters?.ExcludeFilters.ToList() ?? new List<AttributeFilter>();

      // With no user include filter, one default-constructed CoverageFilter is added so the
      // include side is never empty.
      if (includeCoverageFilters.Count == 0)
        includeCoverageFilters.Add(new CoverageFilter());

      if (!disableDefaultFilters)
      {
        var defaultFiltersProvider = context.ComponentContainer.GetComponent<IDefaultFiltersProvider>();
        excludeCoverageFilters.AddRange(defaultFiltersProvider.GetCoverageFilters());
        excludeAttributeFilters.AddRange(defaultFiltersProvider.GetAttributeFilters());

        // Profiler-argument defaults come after the shared defaults; both are skipped together
        // when defaults are disabled.
        excludeCoverageFilters.AddRange(profilerArgumentProcessor.GetDefaultCoverageFilters());
        excludeAttributeFilters.AddRange(profilerArgumentProcessor.GetDefaultAttributeFilters());
      }

      CoverageFilters = new CoverageFilterSet(includeCoverageFilters, excludeCoverageFilters);
      AttributeFilters = new AttributeFilterSet(excludeAttributeFilters);
    }


    public void ApplyParameters(ICoverageConfiguration configuration)
    {
      configuration.SetFilters(CoverageFilters);
      configuration.SetAttributeFilters(AttributeFilters);
    }

    [NotNull]
    public CoverageFilterSet CoverageFilters { get; }

    [NotNull]
    public AttributeFilterSet AttributeFilters { get; }
  }
}
