/*
 * Parse error whose message is built with string.Format, so literal braces in the message must be
 * doubled.
 */
using System;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal class ParsingException : ApplicationException
  {
    public ParsingException(string messageFormat, params object[] args) : base(string.Format(messageFormat, args))
    {
    }
  }
}
