/*
 * For any target that IsTestRunner accepts, excludes Moq from coverage. ShouldExcludeProcess
 * always returns false, so no process is dropped.
 */
using System.Collections.Generic;
using JetBrains.Application;
using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  [ShellComponent]
  internal class MockingFrameworksFiltersProvider : ITargetExecutableSpecificFiltersProvider
  {
    public bool IsApplicable(KnownTargetExecutable targetExecutable)
    {
      return targetExecutable.IsTestRunner();
    }

    public IEnumerable<CoverageFilter> GetExcludeCoverageFilters()
    {
      yield return new CoverageFilter("Moq", "*", "*", "*", true);
    }

    public bool ShouldExcludeProcess(string executable, string commandLine)
    {
      return false;
    }
  }
}
