using System;

namespace JetBrains.dotCover.ConsoleRunner
{
  /// <summary>
  /// Represents a command execution error.
  /// </summary>
  public class CommandExecutionException : ApplicationException
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ApplicationException"/> class with a specified error message.
    /// </summary>
    /// <param name="message">Message</param>
    public CommandExecutionException(string message)
      : base(message)
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="ApplicationException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="message">Message</param>
    /// <param name="innerException">Inner exception</param>
    public CommandExecutionException(string message, Exception innerException)
      : base(message, innerException)
    { }
  }
}
