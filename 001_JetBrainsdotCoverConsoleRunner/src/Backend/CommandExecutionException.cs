/*
 * Signals a failure while running a command; ExceptionsHandler prints its message followed by any
 * inner exception message and returns the ExecutionProblems exit code.
 */
using System;

namespace JetBrains.dotCover.ConsoleRunner.Backend
{
  internal class CommandExecutionException : ApplicationException
  {
    public CommandExecutionException(string message) : base(message)
    {
    }

    public CommandExecutionException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }
}
