/*
 * Signals invalid user input; ExceptionsHandler prints its message, any inner message and a usage
 * hint.
 */
using System;

namespace JetBrains.dotCover.ConsoleRunner.Backend
{
  internal class ValidationException : ApplicationException
  {
    public ValidationException(string message) : base(message)
    {
    }

    public ValidationException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }
}
