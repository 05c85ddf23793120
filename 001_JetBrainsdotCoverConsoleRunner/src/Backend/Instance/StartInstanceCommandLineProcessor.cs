/*
 * Rewrites a command line for a child instance process. It splits the arguments into /key=value
 * pairs, /key flags and bare values. It then drops the start-instance, start-timeout and instance
 * options in any letter case and appends the instance option with the given value. The remaining
 * arguments are joined back into one string, with values quoted where
 * CommandLineUtil.QuoteIfNeeded decides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Instance
{
  internal static class StartInstanceCommandLineProcessor
  {
    /// <summary>
    /// Names are compared ignoring case, so /startinstance is removed just like /StartInstance.
    /// </summary>
    private static readonly ISet<string> ourParametersToRemove =
      new HashSet<string>(
        StartNewInstanceParameter.StartInstanceParameterNames.Concat(
          StartNewInstanceParameter.TimeoutParameterNames.AsArray())
          .Concat(InstanceParameter.ParameterNames),
        StringComparer.OrdinalIgnoreCase);

    public static string PrepareArguments(string commandLine, string instanceValue)
    {
      var keyValuePairs = Deconstruct(commandLine);
      var list = keyValuePairs.Where(pair => !ourParametersToRemove.Contains(pair.Key)).ToList();
      // The instance option is always added last, under the first of InstanceParameter's names.
      list.Add(new KeyValuePair<string, string>(InstanceParameter.ParameterNames.First(), instanceValue));

      return Construct(list);
    }

    private static string Construct(IEnumerable<KeyValuePair<string, string>> keyValuePairs)
    {
      var result = new StringBuilder();

      foreach (var (key, value) in keyValuePairs)
      {
        var isKeyEmpty = string.IsNullOrEmpty(key);
        var isValueEmpty = string.IsNullOrEmpty(value);

        // Pairs with neither a key nor a value contribute nothing, not even a separating space.
        if (isKeyEmpty && isValueEmpty)
          continue;

        if (result.Length != 0)
          result.Append(" ");

        // A null key writes the value alone, and a null value writes /key; otherwise /key=value is
        // written. For example, the pair (Verbose, null) gives /Verbose.
        if (isKeyEmpty)
          result.Append(CommandLineUtil.QuoteIfNeeded(value));
        else if (isValueEmpty)
          result.Append($"/{key}");
        else
          result.Append($"/{key}={CommandLineUtil.QuoteIfNeeded(value)}");
      }

      return result.ToString();
    }

    private static IEnumerable<KeyValuePair<string, string>> Deconstruct(string commandLine)
    {
      // The lazy key pattern splits at the first '=', so '/Filters=+:a=b' gives key Filters and
      // value '+:a=b'. Since the value needs at least one character, '/Key=' falls through to the
      // key-only pattern as key 'Key='.
      var keyValueRegex = new Regex(@"^/(\S+?)=(.+)$");
      var keyOnlyRegex = new Regex(@"^/(\S+)$");

      var parameters = CommandLineUtil.ToArray(commandLine);

      return parameters.Select(
        parameter =>
          {
            var match = keyValueRegex.Match(parameter);
            if (match.Success)
            {
              var key = match.Groups[1].Value;
              var value = match.Groups[2].Value;
              return new KeyValuePair<string, string>(key, value);
            }

            var matchKeyOnly = keyOnlyRegex.Match(parameter);
            if (matchKeyOnly.Success)
              return new KeyValuePair<string, string>(matchKeyOnly.Groups[1].Value, null);

            // Anything else, such as a bare path, is kept as a value with a null key.
            return new KeyValuePair<string, string>(null, parameter);
          });
    }
  }
}
