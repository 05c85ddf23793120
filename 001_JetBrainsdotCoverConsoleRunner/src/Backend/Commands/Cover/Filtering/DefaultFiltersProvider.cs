/*
 * Supplies the built-in exclusions used when default filtering is on: module masks from the
 * system-module provider, each wrapped as a coverage filter, and attribute filters from the
 * generated-code provider. Both collaborators are injected and only forwarded to.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.dotCover.ClientCore.Filtering.Model.Interface;
using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Filtering
{
  [ShellComponent]
  internal class DefaultFiltersProvider : IDefaultFiltersProvider
  {
    [NotNull] private readonly ISystemModuleFiltersProvider mySystemModuleFiltersProvider;
    [NotNull] private readonly IGeneratedCodeFiltersProvider myGeneratedCodeFiltersProvider;

    public DefaultFiltersProvider(
      [NotNull] ISystemModuleFiltersProvider systemModuleFiltersProvider,
      [NotNull] IGeneratedCodeFiltersProvider generatedCodeFiltersProvider)
    {
      mySystemModuleFiltersProvider = systemModuleFiltersProvider;
      myGeneratedCodeFiltersProvider = generatedCodeFiltersProvider;
    }

    public IEnumerable<CoverageFilter> GetCoverageFilters()
    {
      // The masks are fetched now, but each one is wrapped in its own CoverageFilter only as the
      // caller enumerates the result.
      return mySystemModuleFiltersProvider.GetExcludeModuleMasks().Select(mask => new CoverageFilter(mask));
    }

    public IEnumerable<AttributeFilter> GetAttributeFilters()
    {
      return myGeneratedCodeFiltersProvider.GetAttributeFilters();
    }
  }
}
