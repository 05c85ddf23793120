using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands
{
  /// <summary>
  /// Factory for <see cref="IConsoleCommand"/>.
  /// </summary>
  internal interface IConsoleCommandFactory
  {
    /// <summary>
    /// Gets the dotCover command name.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets the dotCover command short name.
    /// Matches the value returned by <see cref="Name"/> 
    /// if no shortcut is available for the given command.
    /// </summary>
    string ShortName { get; }

    /// <summary>
    /// Gets the help section for the command.
    /// </summary>
    IHelpResource Help { get; }

    /// <summary>
    /// Checks whether the current factory can handle the given command.
    /// </summary>
    /// <param name="commandName">The command name to check this factory agains.</param>
    bool CanHandle(string commandName);

    /// <summary>
    /// Creates a new dotCover command.
    /// </summary>
    /// <param name="context">The context to execute the given command in.</param>
    /// <param name="bag">Parameters to create the command with.</param>
    /// <returns>The created command</returns>
    IConsoleCommand Create(CommandExecutionContext context, IParametersBag bag);
  }
}
