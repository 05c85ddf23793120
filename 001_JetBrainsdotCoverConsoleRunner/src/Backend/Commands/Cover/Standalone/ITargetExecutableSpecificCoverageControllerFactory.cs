/*
 * Factory chosen per target executable: IsApplicable tests a target, and TryCreate builds a
 * controller from the target, its arguments, its working and temp directories and the per-test
 * flag, or returns null.
 */
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal interface ITargetExecutableSpecificCoverageControllerFactory
  {
    bool IsApplicable([NotNull] FileSystemPath targetExecutable, KnownTargetExecutable knownTargetExecutable,
      [NotNull] IMessageWriter messageWriter);

    [CanBeNull]
    ITargetExecutableSpecificCoverageController TryCreate(
      Lifetime lifetime, [NotNull] IParametersBag bag, [NotNull] FileSystemPath targetExecutable, KnownTargetExecutable knownTargetExecutable,
      string targetArguments, [NotNull] FileSystemPath targetWorkingDir, FileSystemPath tempDir,
      [NotNull] IMessageWriter messageWriter, bool collectPerTest);
  }
}
