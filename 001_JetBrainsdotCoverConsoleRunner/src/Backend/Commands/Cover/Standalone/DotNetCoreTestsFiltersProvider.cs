/*
 * Applies only when a target passes both IsDotNetCore and IsTestRunner. It then excludes
 * Newtonsoft.Json and any coverlet.* name from coverage, and it never asks for a whole process to
 * be excluded.
 */
using System.Collections.Generic;
using JetBrains.Application;
using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  [ShellComponent]
  internal class DotNetCoreTestsFiltersProvider : ITargetExecutableSpecificFiltersProvider
  {
    public bool IsApplicable(KnownTargetExecutable targetExecutable)
    {
      return targetExecutable.IsDotNetCore() && targetExecutable.IsTestRunner();
    }

    public IEnumerable<CoverageFilter> GetExcludeCoverageFilters()
    {
      yield return new CoverageFilter("Newtonsoft.Json", "*", "*", "*", true);
      yield return new CoverageFilter("coverlet.*", "*", "*", "*", true);
    }

    public bool ShouldExcludeProcess(string executable, string commandLine)
    {
      return false;
    }
  }
}
