/*
 * Builds a CommandExecutionContext for one run, with an Ok exit code to start. The same lifetime
 * is used both for the context and for the host the context may create.
 */
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.CommandLineParser;
using JetBrains.dotCover.ConsoleRunner.Startup;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend
{
  internal static class CommandExecutionContextFactory
  {
    public static CommandExecutionContext Create(
      Lifetime lifetime,
      FileSystemPath startupDirectory,
      IParsedCommandLine commandLine,
      PathConverter pathConverter,
      IMessageWriter messageWriter,
      bool isRunningUnderTeamCity)
    {
      // The host and its container are created against the run's lifetime only when
      // ComponentContainer is first read, so commands that never touch it skip host setup.
      var container = Lazy.Of(() => DotCoverHostFactory.CreateSimpleHost(lifetime).GetContainer(), false);

      return new CommandExecutionContext(
        startupDirectory,
        commandLine,
        messageWriter,
        container,
        pathConverter,
        isRunningUnderTeamCity,
        ExitCodes.Ok,
        lifetime);
    }
  }
}
