/*
 * Holds what a command needs while it runs: the parameters bag, an action that runs a callback
 * against a component container, the available commands, whether paths are made absolute, and the
 * executable location. These are fixed at construction. Only ExitCode can change afterwards, and
 * it starts from the default passed in.
 */
using System;
using System.Collections.Generic;
using JetBrains.ComponentModel;
using JetBrains.dotCover.ConsoleRunner.Commands;
using JetBrains.dotCover.ConsoleRunner.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands
{
  internal class CommandExecutionContext : ICommandExecutionContext
  {
    public CommandExecutionContext(IParametersBag parametersBag, Action<Action<IComponentContainer>> shellExecutor,
      IEnumerable<ICommandDescriptor> availableCommands, bool convertPathsToAbsolute,
      string executableLocation, int defaultExitCode)
    {
      ParametersBag = parametersBag;
      ShellExecutor = shellExecutor;
      AvailableCommands = availableCommands;
      ConvertPathsToAbsolute = convertPathsToAbsolute;
      ExecutableLocation = executableLocation;
      ExitCode = defaultExitCode;
    }

    public IParametersBag ParametersBag { get; private set; }
    public Action<Action<IComponentContainer>> ShellExecutor { get; private set; }
    public IEnumerable<ICommandDescriptor> AvailableCommands { get; private set; }
    public bool ConvertPathsToAbsolute { get; private set; }
    public string ExecutableLocation { get; private set; }

    public int ExitCode { get; set; }
  }
}
