/*
 * Applies to targets whose properties include every bit of XUnitRunner and excludes the xunit
 * libraries and runners from coverage. No whole process is excluded.
 */
using System.Collections.Generic;
using JetBrains.Application;
using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  [ShellComponent]
  internal class XUnitFiltersProvider : ITargetExecutableSpecificFiltersProvider
  {
    public bool IsApplicable(KnownTargetExecutable targetExecutable)
    {
      return targetExecutable.Properties.HasFlag(TargetExecutableProperties.XUnitRunner);
    }

    public IEnumerable<CoverageFilter> GetExcludeCoverageFilters()
    {
      yield return new CoverageFilter("xunit.console*", "*", "*", "*", true);
      // The bare name "xunit" matches only itself, so the extensions, core, abstractions and
      // assert names each need their own entry, while console, runner and execution names use
      // trailing masks.
      yield return new CoverageFilter("xunit", "*", "*", "*", true);
      yield return new CoverageFilter("xunit.extensions", "*", "*", "*", true);
      yield return new CoverageFilter("xunit.runner*", "*", "*", "*", true);
      yield return new CoverageFilter("xunit.core", "*", "*", "*", true);
      yield return new CoverageFilter("xunit.execution*", "*", "*", "*", true);
      yield return new CoverageFilter("xunit.abstractions", "*", "*", "*", true);
      yield return new CoverageFilter("xunit.assert", "*", "*", "*", true);
    }

    public bool ShouldExcludeProcess(string executable, string commandLine)
    {
      return false;
    }
  }
}
