/*
 * Rebuilds a command-line string from a parsed command line, quoting values and trailing arguments
 * where needed.
 */
using System;
using System.Linq;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.CommandLineParser
{
  internal static class ParsedCommandLineExtensions
  {
    public static string GetCommandLineString(this IParsedCommandLine commandLine)
    {
      // Arguments are joined with single spaces. The ?? turns a null result from Join into an
      // empty string.
      var commandLineString = StringUtil.Join(
                                commandLine.Arguments.Select(a => GetCommandLineEntry(a)),
                                " ") ?? "";

      // The separator and the trailing tokens are appended only when trailing tokens exist. For
      // example, "/Output:r.xml" followed by "--" and "x" rebuilds as "/Output:r.xml -- x".
      return commandLine.AdditionalArguments.IsNullOrEmpty()
        ? commandLineString
        : commandLineString + " " + commandLine.AdditionalArgsSeparator + " " +
          StringUtil.Join(commandLine.AdditionalArguments.Select(CommandLineUtil.QuoteIfNeeded), " ");
    }

    /// <summary>
    /// Concatenates prefix, key, separator and quoted value, using empty strings for absent parts.
    /// For ("/", "Output", "r.xml", ':') it gives "/Output:r.xml".
    /// </summary>
    public static string GetCommandLineEntry(this ParsedArgument argument)
    {
      var quotedValue = argument.Value != null
        ? CommandLineUtil.QuoteIfNeeded(argument.Value)
        : String.Empty;
      return (argument.Prefix ?? String.Empty) +
             (argument.Key ?? String.Empty) +
             (argument.KeyValueSeparator.HasValue ? argument.KeyValueSeparator.Value.ToString() : String.Empty) +
             quotedValue;
    }
  }
}
