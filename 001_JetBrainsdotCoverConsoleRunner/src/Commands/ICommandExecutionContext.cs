/*
 * Gives a command what it needs while it is prepared and run: parsed parameters, an executor that
 * supplies the component container, the known commands, a path-conversion flag and a settable exit
 * code.
 */
using System;
using System.Collections.Generic;
using JetBrains.Application;
using JetBrains.ComponentModel;
using JetBrains.dotCover.ConsoleRunner.Impl.Commands;
using JetBrains.dotCover.ConsoleRunner.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Commands
{
  public interface ICommandExecutionContext
  {
    IParametersBag ParametersBag { get; }

    Action<Action<IComponentContainer>> ShellExecutor { get; }

    IEnumerable<ICommandDescriptor> AvailableCommands { get; }

    bool ConvertPathsToAbsolute { get; }

    int ExitCode { get; set; }

    string ExecutableLocation { get; }
  }
}
