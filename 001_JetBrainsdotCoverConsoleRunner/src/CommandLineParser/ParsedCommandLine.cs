/*
 * Result of parsing: the parsed arguments, the raw tokens that followed the separator, and the
 * separator string itself, so the line can be rebuilt later.
 */
using System.Collections.Generic;

namespace JetBrains.dotCover.ConsoleRunner.CommandLineParser
{
  internal class ParsedCommandLine : IParsedCommandLine
  {
    public IEnumerable<ParsedArgument> Arguments { get; }

    public IEnumerable<string> AdditionalArguments { get; }

    public string AdditionalArgsSeparator { get; }

    public ParsedCommandLine(IEnumerable<ParsedArgument> arguments, IEnumerable<string> additionalArguments = null, string additionalArgsSeparator = null)
    {
      Arguments = arguments;
      AdditionalArguments = additionalArguments;
      AdditionalArgsSeparator = additionalArgsSeparator;
    }
  }
}
