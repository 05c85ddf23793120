/*
 * Holds what a running console command shares: the message writer, the path converter, the
 * TeamCity flag, the runner's lifetime and a component container. ExitCode starts at the given
 * default and can be set, so a command can change the process result.
 */
using System;
using JetBrains.DataFlow;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.Shared.LightContainer;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands
{
  internal class CommandExecutionContext(
    IMessageWriter messageWriter,
    Lazy<ILightContainer> componentContainer,
    PathConverter pathConverter,
    bool isRunningUnderTeamCity,
    int defaultExitCode,
    Lifetime consoleRunnerLifetime)
  {
    public IMessageWriter MessageWriter { get; } = messageWriter;
    public PathConverter PathConverter { get; } = pathConverter;
    public bool IsRunningUnderTeamCity { get; } = isRunningUnderTeamCity;
    public int ExitCode { get; set; } = defaultExitCode;
    public Lifetime ConsoleRunnerLifetime { get; } = consoleRunnerLifetime;
    /// <summary>
    /// Reading this builds the container on first access; it is not built before that.
    /// </summary>
    public ILightContainer ComponentContainer => myComponentContainer.Value;

    private readonly Lazy<ILightContainer> myComponentContainer = componentContainer;

  }
}
