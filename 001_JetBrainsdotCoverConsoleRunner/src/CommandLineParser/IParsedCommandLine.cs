/*
 * Parsed command line: the parsed arguments plus optional additional arguments and their optional
 * separator.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace JetBrains.dotCover.ConsoleRunner.CommandLineParser
{
  internal interface IParsedCommandLine
  {
    IEnumerable<ParsedArgument> Arguments { get; }

    [CanBeNull]
    IEnumerable<string> AdditionalArguments { get; }

    [CanBeNull]
    string AdditionalArgsSeparator { get; }
  }
}
