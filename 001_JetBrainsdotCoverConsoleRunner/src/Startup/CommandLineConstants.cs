/*
 * Prefixes and separators the parser uses per platform. "--" is a key prefix and also the
 * trailing-arguments separator; the parser treats a token that is exactly "--" as the separator.
 */
namespace JetBrains.dotCover.ConsoleRunner.Startup
{
  internal static class CommandLineConstants
  {
    public const string AdditionalArgsSeparator = "--";

    public static readonly string[] DotCoverWindowsKeyPrefixes = { "/", "--" };
    public static readonly char[] DotCoverWindowsKeyValueSeparators = { ':', '=' };

    public static readonly string[] DotCoverUnixKeyPrefixes = { "--" };
    /// <summary>
    /// The space here lets a key take its value from the next token.
    /// </summary>
    public static readonly char[] DotCoverUnixKeyValueSeparators = { ':', '=', ' ' };
  }
}
