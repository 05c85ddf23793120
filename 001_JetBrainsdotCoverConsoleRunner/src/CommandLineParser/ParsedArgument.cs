/*
 * Holds one command-line token split into prefix, key, separator and value. A bare positional
 * token sets only Value, and a key-only switch has no Value and no separator.
 */
using JetBrains.Annotations;

namespace JetBrains.dotCover.ConsoleRunner.CommandLineParser
{
  internal class ParsedArgument
  {
    [CanBeNull]
    public string Prefix { get; }
  
    [CanBeNull]
    public string Key { get; }
  
    [CanBeNull]
    public string Value { get; }
  
    /// <summary>
    /// Null when no value was attached. It is a space when the value was taken from the following
    /// token.
    /// </summary>
    public char? KeyValueSeparator { get; }

    public ParsedArgument([CanBeNull] string prefix = null,
      [CanBeNull] string key = null,
      [CanBeNull] string value = null,
      char? keyValueSeparator = null)
    {
      Prefix = prefix;
      Key = key;
      Value = value;
      KeyValueSeparator = keyValueSeparator;
    }
  }
}
