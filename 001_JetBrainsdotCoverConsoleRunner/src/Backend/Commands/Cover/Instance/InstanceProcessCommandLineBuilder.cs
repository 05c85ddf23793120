/*
 * Rewrites the runner's own parsed command line into the one passed to a started coverage instance
 * process. The start-instance, start-instance-timeout and instance options are dropped, and a
 * LogFile path gets the instance id folded into its file name. Every other argument is kept as it
 * was, and one instance option carrying the id is appended at the end. Additional arguments and
 * their separator are carried over unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.dotCover.ConsoleRunner.CommandLineParser;
using JetBrains.dotCover.ConsoleRunner.Startup;
using JetBrains.Annotations;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Instance
{
  internal static class InstanceProcessCommandLineBuilder
  {
    /// <summary>
    /// The comparison ignores case, so these options are dropped whatever casing the user typed.
    /// </summary>
    [NotNull]
    private static readonly ISet<string> ourParametersToRemove = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
      {
        ParameterNames.StartInstance,
        ParameterNames.StartInstanceTimeout,
        ParameterNames.Instance
      };

    public static string Build([NotNull] IParsedCommandLine originalCommandLine, string instanceId)
    {
      var newCommandLineArguments = new List<ParsedArgument>();
      foreach (var argument in originalCommandLine.Arguments)
      {
        // Positional arguments have a null key, so they skip both checks and are always kept.
        if (argument.Key != null && ourParametersToRemove.Contains(argument.Key))
          continue;

        if (argument.Key != null && argument.Key.Equals("LogFile", StringComparison.OrdinalIgnoreCase))
        {
          var logFilePath = FileSystemPath.TryParse(argument.Value);
          // A LogFile value that does not parse as a path falls through and is copied unchanged.
          if (!logFilePath.IsNullOrEmpty())
          {
            // Example: C:\logs\run.txt with id 7 becomes C:\logs\run.instance#7.txt, in the same
            // directory; a path with no extension gets no trailing dot.
            var newLogFile = logFilePath.NameWithoutExtension + ".instance#" + instanceId;
            if (!logFilePath.ExtensionNoDot.IsNullOrEmpty())
            {
              newLogFile += logFilePath.ExtensionWithDot;
            }

            newCommandLineArguments.Add(
              new NewCommandLineArgument(argument.Key, (logFilePath.Directory / newLogFile).FullPath));
            continue;
          }
        }

        newCommandLineArguments.Add(argument);
      }

      newCommandLineArguments.Add(new NewCommandLineArgument(ParameterNames.Instance, instanceId));

      return new ParsedCommandLine(
        newCommandLineArguments,
        originalCommandLine.AdditionalArguments,
        originalCommandLine.AdditionalArgsSeparator).GetCommandLineString();
    }

    private class NewCommandLineArgument : ParsedArgument
    {
      /// <summary>
      /// Arguments built here use the first key prefix and key-value separator for the current
      /// platform, so they render in that platform's native form.
      /// </summary>
      public NewCommandLineArgument(string key, string value)
        : base(GetPrefix(), key, value, GetKeyValueSeparator())
      {
      }

      private static string GetPrefix()
      {
        return PlatformUtil.IsRunningUnderWindows
          ? CommandLineConstants.DotCoverWindowsKeyPrefixes.First()
          : CommandLineConstants.DotCoverUnixKeyPrefixes.First();
      }

      private static char GetKeyValueSeparator()
      {
        return PlatformUtil.IsRunningUnderWindows
          ? CommandLineConstants.DotCoverWindowsKeyValueSeparators.First()
          : CommandLineConstants.DotCoverUnixKeyValueSeparators.First();
      }
    }
  }
}
