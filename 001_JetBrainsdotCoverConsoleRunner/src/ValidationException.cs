/*
 * Signals that user-supplied parameters or inputs are missing or invalid, optionally wrapping a
 * cause.
 */
using System;

namespace JetBrains.dotCover.ConsoleRunner
{
  public class ValidationException : ApplicationException
  {
    public ValidationException(string message)
      : base(message)
    {
    }

    public ValidationException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }
}
