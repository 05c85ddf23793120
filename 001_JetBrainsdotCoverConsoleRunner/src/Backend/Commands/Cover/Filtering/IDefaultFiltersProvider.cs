/*
 * Contract for the built-in coverage and attribute exclusions that filtering adds when default
 * filters are not disabled.
 */
using System.Collections.Generic;
using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Filtering
{
  internal interface IDefaultFiltersProvider
  {
    IEnumerable<CoverageFilter> GetCoverageFilters();
    
    IEnumerable<AttributeFilter> GetAttributeFilters();
  }
}
