/*
 * Applies only to the Mono instance, which is chosen by identity because Mono carries no flags. It
 * excludes Mono.* and I18N names and never excludes a whole process.
 */
using System.Collections.Generic;
using JetBrains.Application;
using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  [ShellComponent]
  internal class MonoFiltersProvider : ITargetExecutableSpecificFiltersProvider
  {
    public bool IsApplicable(KnownTargetExecutable targetExecutable)
    {
      return targetExecutable == KnownTargetExecutable.Mono;
    }

    public IEnumerable<CoverageFilter> GetExcludeCoverageFilters()
    {
      yield return new CoverageFilter("Mono.*", "*", "*", "*", true);
      // Listed separately from "I18N.*" because that mask needs the dot and so does not cover the
      // bare name.
      yield return new CoverageFilter("I18N", "*", "*", "*", true);
      yield return new CoverageFilter("I18N.*", "*", "*", "*", true);
    }

    public bool ShouldExcludeProcess(string executable, string commandLine)
    {
      return false;
    }
  }
}
