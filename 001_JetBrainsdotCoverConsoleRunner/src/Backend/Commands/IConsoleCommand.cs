namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands
{
  /// <summary>
  /// Represents a command to be executed.
  /// </summary>
  internal interface IConsoleCommand
  {
    /// <summary>
    /// Executes the command.
    /// </summary>
    void Execute();
  }
}
