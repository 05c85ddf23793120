/*
 * Factory contract that builds a profiler argument processor from the execution context, the
 * parameter bag, a temporary directory and a flag for collecting coverage per test.
 */
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal interface IProfilerArgumentProcessorFactory
  {
    [NotNull]
    IProfilerArgumentProcessor CreateProfilerArgumentProcessor(
      [NotNull] CommandExecutionContext context,
      [NotNull] IParametersBag bag,
      [NotNull] FileSystemPath tempDir,
      bool collectPerTest);
  }
}
