/*
 * Splits command-line tokens into ParsedArgument objects using configurable key prefixes and
 * key/value separators, and stops at the additional-arguments separator. Prefixes are ordered so
 * that a longer, extending prefix is tried first. When a space separator is configured, a key's
 * value may come from the next token.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.CommandLineParser
{
  internal class UniversalCommandLineParser
  {
    private readonly string[] myKeyPrefixes;
    private readonly char[] myKeyValueSeparators;
    private readonly bool mySpaceKeyValueSeparatorAllowed;
    private readonly string myAdditionalArgsSeparator;

    public UniversalCommandLineParser(string[] keyPrefixes, char[] keyValueSeparators, string additionalArgsSeparator)
    {
      // Order matters here because matching takes the first prefix that fits.
      myKeyPrefixes = NormalizeKeyPrefixes(keyPrefixes);
      // Space is removed from the in-token separators. If it was present, the array shrinks, which
      // enables taking a value from the next token.
      myKeyValueSeparators = keyValueSeparators.ArrayExcept(' ');
      mySpaceKeyValueSeparatorAllowed = myKeyValueSeparators.Length < keyValueSeparators.Length;
      myAdditionalArgsSeparator = additionalArgsSeparator;
    }
    
    public IParsedCommandLine ParseCommandLine(string commandLine)
    {
      return ParseCommandLine(CommandLineUtil.ToArray(commandLine));
    }

    public IParsedCommandLine ParseCommandLine(string[] args)
    {
      var arguments = new List<ParsedArgument>();
      var additionalArguments = new List<string>();
      for (var i = 0; i < args.Length; i++)
      {
        var arg = args[i];
        // This check runs before prefix matching. A bare "--" token therefore ends parsing even
        // though "--" is also a key prefix, and every later token is kept verbatim.
        if (arg == myAdditionalArgsSeparator)
        {
          for (var j = i + 1; j < args.Length; j++)
            additionalArguments.Add(args[j]);

          break;
        }
  
        // The first fitting prefix wins. Tokens with no prefix become value-only arguments.
        var keyPrefix = myKeyPrefixes.FirstOrDefault(p => arg.StartsWith(p));
        if (keyPrefix == null)
        {
          arguments.Add(new ParsedArgument(value: arg));
          continue;
        }
  
        arg = arg.Substring(keyPrefix.Length);
        // The first separator in the token does the split, so "/Filters:+:a" gives key "Filters"
        // and value "+:a".
        var keyValueSeparatorIndex = arg.IndexOfAny(myKeyValueSeparators);
        if (keyValueSeparatorIndex >= 0)
        {
          var key = arg.Substring(0, keyValueSeparatorIndex);
          var value = arg.Substring(keyValueSeparatorIndex + 1);
          var keyValueSeparator = arg[keyValueSeparatorIndex];
          
          arguments.Add(new ParsedArgument(prefix: keyPrefix, key: key, value: value, keyValueSeparator: keyValueSeparator));
          continue;
        }
  
        // The key takes no value from the next token when space separation is off, when it is the
        // last token, or when the next token starts with a prefix. For example, "--Output --Log"
        // yields two key-only switches.
        if (!mySpaceKeyValueSeparatorAllowed ||
            i == args.Length - 1 ||
            myKeyPrefixes.Any(args[i + 1].StartsWith))
        {
          arguments.Add(new ParsedArgument(prefix: keyPrefix, key: arg));
          continue;
        }
  
        // Otherwise the next token is used as the value, and the extra increment skips it.
        arguments.Add(new ParsedArgument(prefix: keyPrefix, key: arg, value: args[i + 1], keyValueSeparator: ' '));
        i++;
      }
  
      return new ParsedCommandLine(arguments, additionalArguments, myAdditionalArgsSeparator);
    }

    /// <summary>
    /// Copies the prefixes, then sorts them so that a prefix extending another comes before it,
    /// letting the longer prefix match first. Prefixes where neither starts with the other compare
    /// as equal.
    /// </summary>
    private static string[] NormalizeKeyPrefixes(string[] keyPrefixes)
    {
      var normalizedPrefixes = new string[keyPrefixes.Length];
      keyPrefixes.CopyTo(normalizedPrefixes, 0);
      normalizedPrefixes.Sort((prefix1, prefix2) =>
      {
        if (Equals(prefix1, prefix2))
          return 0;

        if (prefix1.StartsWith(prefix2))
          return -1;

        if (prefix2.StartsWith(prefix1))
          return 1;

        return 0;
      });

      return normalizedPrefixes;
    }
  }
}
