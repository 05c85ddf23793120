/*
 * Decides whether a spawned process matches the target executable, optionally a known one, and
 * gives an explanation through the out message.
 */
using JetBrains.Annotations;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal interface IProfileeProcessChecker
  {
    bool IsSupportedTargetExecutableForProcess(string processExecutable, string processCommandLine,
      string targetExecutableName, [CanBeNull] KnownTargetExecutable knownTargetExecutable, out string message);
  }
}
