/*
 * Bundles the state one console command run needs: startup directory, parsed command line, message
 * writer, path converter, TeamCity flag, lifetime and an exit code the command may overwrite. The
 * component container is held lazily, so it is only built when something first reads
 * ComponentContainer.
 */
using System;
using JetBrains.dotCover.ConsoleRunner.CommandLineParser;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend
{
  internal class CommandExecutionContext
  {
    /// <summary>
    /// Deferred container, created on the first read of ComponentContainer rather than at
    /// construction.
    /// </summary>
    private readonly Lazy<ILightContainer> myComponentContainer;

    public FileSystemPath StartupDirectory { get; }

    public IParsedCommandLine CommandLine { get; }

    public IMessageWriter MessageWriter { get; }

    public PathConverter PathConverter { get; }

    public bool IsRunningUnderTeamCity { get; }

    /// <summary>
    /// Starts at the default passed in. The entry point reads it back after the command runs and
    /// returns it as the process exit code.
    /// </summary>
    public int ExitCode { get; set; }
    
    public Lifetime ConsoleRunnerLifetime { get; }

    public CommandExecutionContext(
      FileSystemPath startupDirectory,
      IParsedCommandLine commandLine,
      IMessageWriter messageWriter,
      Lazy<ILightContainer> componentContainer,
      PathConverter pathConverter,
      bool isRunningUnderTeamCity,
      int defaultExitCode,
      Lifetime consoleRunnerLifetime)
    {
      StartupDirectory = startupDirectory;
      CommandLine = commandLine;
      MessageWriter = messageWriter;
      myComponentContainer = componentContainer;
      PathConverter = pathConverter;
      IsRunningUnderTeamCity = isRunningUnderTeamCity;
      ExitCode = defaultExitCode;
      ConsoleRunnerLifetime = consoleRunnerLifetime;
    }

    public ILightContainer ComponentContainer => myComponentContainer.Value;
  }
}
