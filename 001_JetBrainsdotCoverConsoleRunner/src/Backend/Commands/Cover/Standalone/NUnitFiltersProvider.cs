/*
 * Applies to targets whose properties include every bit of NUnitRunner. It excludes NUnit's own
 * console, agent, framework, engine, core, v2 and test adapter names, together with any
 * *-project-loader name. ShouldExcludeProcess always returns false.
 */
using System.Collections.Generic;
using JetBrains.Application;
using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  [ShellComponent]
  internal class NUnitFiltersProvider : ITargetExecutableSpecificFiltersProvider
  {
    public bool IsApplicable(KnownTargetExecutable targetExecutable)
    {
      return targetExecutable.Properties.HasFlag(TargetExecutableProperties.NUnitRunner);
    }

    public IEnumerable<CoverageFilter> GetExcludeCoverageFilters()
    {
      // One mask covers both "nunit-console" and "nunit3-console".
      yield return new CoverageFilter("nunit*-console*", "*", "*", "*", true);
      yield return new CoverageFilter("nunit-agent*", "*", "*", "*", true);
      yield return new CoverageFilter("nunit.framework", "*", "*", "*", true);
      yield return new CoverageFilter("nunit.engine*", "*", "*", "*", true);
      yield return new CoverageFilter("nunit.core*", "*", "*", "*", true);
      yield return new CoverageFilter("nunit*v2*", "*", "*", "*", true);
      yield return new CoverageFilter("*-project-loader", "*", "*", "*", true);
      yield return new CoverageFilter("NUnit*TestAdapter", "*", "*", "*", true);
    }

    public bool ShouldExcludeProcess(string executable, string commandLine)
    {
      return false;
    }
  }
}
