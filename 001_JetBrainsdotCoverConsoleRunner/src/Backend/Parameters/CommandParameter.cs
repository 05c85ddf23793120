/*
 * Consumes the next unkeyed token as the command name and resolves it to the one factory that
 * accepts it. A missing or unknown name throws a ValidationException.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class CommandParameter
  {
    public IConsoleCommandFactory Value { get; }

    public CommandParameter(IParametersBag bag, IEnumerable<IConsoleCommandFactory> consoleCommandFactories)
    {
      var commandName = bag.TryConsumeNextNonKeyed();
      if (string.IsNullOrEmpty(commandName))
        throw new ValidationException("Command is not specified");

      // SingleOrDefault throws InvalidOperationException if two factories accept the same name.
      Value = consoleCommandFactories.SingleOrDefault(f => f.CanHandle(commandName)) ??
              throw new ValidationException($"Unknown command: '{commandName}'");
    }
  }
}
