/*
 * Describes one console command: its long and short names, its help text, how positional arguments
 * map to named ones, and how it builds a runnable command.
 */
using JetBrains.dotCover.ConsoleRunner.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Commands
{
  public interface ICommandDescriptor
  {
    string Name { get; }

    string ShortName { get; }

    IHelpResource Help { get; }

    bool AcceptsSimplifiedArguments(int argumentsNumber);

    string[] GetSimplifiedArgumentNames(int argumentsNumber);

    IValidatedCommand PrepareCommand(ICommandExecutionContext context);
  }
}
