/*
 * Target-specific filtering: it applies to certain known targets, adds exclusion filters and
 * decides, by executable and command line, which spawned processes are left out.
 */
using System.Collections.Generic;
using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal interface ITargetExecutableSpecificFiltersProvider
  {
    bool IsApplicable(KnownTargetExecutable targetExecutable);

    IEnumerable<CoverageFilter> GetExcludeCoverageFilters();

    bool ShouldExcludeProcess(string executable, string commandLine);
  }
}
