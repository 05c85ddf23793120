using System;
using System.IO;
using System.Linq;
using System.Text;
using JetBrains.Annotations;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  /// <summary>
  /// Processes user-supplied target arguments string for common problems if required
  /// </summary>
  internal static class TargetArgumentsProcessor
  {
    private const char UnsplittableBlockSeparator = '"';

    private static readonly char[] ourSeparators = { ' ', '=', ':', UnsplittableBlockSeparator };

    private static readonly string[] ourRelativePathIndicators = { @".\", @"..\", @"./", @"../" };

    /// <summary>
    /// On Windows this is ":\", so a drive-rooted path such as C:\x is treated as already absolute
    /// and its colon is not taken as a separator.
    /// </summary>
    private static readonly string ourFullPathIndicator = string.Empty + Path.VolumeSeparatorChar + Path.DirectorySeparatorChar;

    /// <summary>
    /// Replaces all the relative paths in the given args string with absolute ones.
    /// Doesn't handle "xxx"/xxxx- and <c>/property:xxx</c>-like arguments for MsTest and MsBuild correspondingly
    /// </summary>
    /// <param name="argumentsString">The source args string</param>
    /// <param name="baseFolder">The base folder to apply absolute paths to</param>
    /// <returns>The args string with all the relative paths replaced</returns>
    /// <exception cref="ArgumentNullException"><paramref name="argumentsString"/> or <paramref name="baseFolder"/> is a nullref</exception>
    [NotNull]
    public static string ConvertRelativePathsToAbsoluteInArgumentsString([NotNull] string argumentsString, [NotNull] string baseFolder)
    {
      if (argumentsString == null)
        throw new ArgumentNullException(nameof(argumentsString));

      if (baseFolder == null)
        throw new ArgumentNullException(nameof(baseFolder));

      return ProcessArgumentsString(argumentsString, source => PerformConversion(source, baseFolder, true, true));
    }

    /// <summary>
    /// Converts the relative paths in the given string to the absolute ones.
    /// Useful for working directory, for instance.
    /// </summary>
    /// <param name="pathString">The path to convert</param>
    /// <param name="baseFolder">The base folder for conversion</param>
    /// <param name="normalize">Whether to normalize the path with <see cref="Path.GetFullPath"/></param>
    /// <returns>The converted path</returns>
    /// <exception cref="ArgumentNullException"><paramref name="pathString"/> or <paramref name="baseFolder"/> is a nullref</exception>
    [NotNull]
    public static string ConvertRelativePathToAbsolute([NotNull] string pathString, [NotNull] string baseFolder, bool normalize)
    {
      if (pathString == null)
        throw new ArgumentNullException(nameof(pathString));

      if (baseFolder == null)
        throw new ArgumentNullException(nameof(baseFolder));

      return PerformConversion(pathString, baseFolder, false, normalize);
    }

    [NotNull]
    private static string ProcessArgumentsString([NotNull] string sourceString, [NotNull] Func<string, string> processor)
    {
      if (sourceString == null)
        throw new ArgumentNullException(nameof(sourceString));

      if (processor == null)
        throw new ArgumentNullException(nameof(processor));

      var targetStringBuilder = new StringBuilder();

      var quotesCounter = 0;
      var startIndex = 0;
      var index = 0;
      while (true)
      {
        // Splits on space, '=', ':' or a quote; a value like /out=..\r.xml gives "/out" and
        // "..\r.xml" as separate pieces, each passed through the processor.
        var nextIndex = sourceString.IndexOfAny(ourSeparators, index);
        // A separator followed by the directory separator marks a drive root, so the search skips
        // past it and the drive letter stays in the same piece.
        if (nextIndex > -1 && nextIndex + 1 < sourceString.Length
          && sourceString.Substring(nextIndex, 2) == ourFullPathIndicator)
        {
          nextIndex = sourceString.IndexOfAny(ourSeparators, nextIndex + 1);
        }

        if (nextIndex == -1)
        {
          ProcessValue(sourceString, startIndex, sourceString.Length, processor, targetStringBuilder);
          break;
        }

        // Quotes never end a piece; they only toggle the count, so separators inside an open quote
        // pair (odd count) are kept as part of the value.
        if (sourceString[nextIndex] == UnsplittableBlockSeparator)
        {
          quotesCounter++;
          index = nextIndex + 1;
        }
        else if (quotesCounter % 2 == 1)
        {
          index = nextIndex + 1;
        }
        else
        {
          ProcessValue(sourceString, startIndex, nextIndex, processor, targetStringBuilder);
          // The separator itself is copied unchanged, so the output keeps the original spacing and
          // punctuation between pieces.
          targetStringBuilder.Append(sourceString[nextIndex]);

          startIndex = index = nextIndex + 1;
          quotesCounter = 0;
        }
      }

      return targetStringBuilder.ToString();
    }

    private static void ProcessValue(string sourceString, int startIndex, int endIndex,
      Func<string, string> processor, StringBuilder result)
    {
      var withoutAdditionalSeparators = sourceString.Substring(startIndex, endIndex - startIndex);
      var withQuotes = IsQuoted(withoutAdditionalSeparators);

      withoutAdditionalSeparators = withoutAdditionalSeparators.Trim(UnsplittableBlockSeparator);
      var processedString = processor(withoutAdditionalSeparators);
      // A converted path may gain spaces from the base folder, so it is requoted to stay one
      // argument.
      var needQuotes = withQuotes || processedString.Contains(' ');
      if (needQuotes)
        result.Append(UnsplittableBlockSeparator);

      result.Append(processedString);
      if (needQuotes)
        result.Append(UnsplittableBlockSeparator);
    }

    /// <summary>
    /// A string of two quotes only is not treated as quoted, so an empty quoted value loses its
    /// quotes.
    /// </summary>
    private static bool IsQuoted(string substring) =>
      substring.Length > 2 && substring.First() == UnsplittableBlockSeparator && substring.Last() == UnsplittableBlockSeparator;

    private static string PerformConversion(string pathString, string baseFolder, bool inArguments, bool normalize)
    {
      // Inside an argument string only pieces containing ./ or ../ style markers are touched;
      // plain words such as switches or file names pass through unchanged.
      if (inArguments
        && !ourRelativePathIndicators.Any(pathString.Contains))
      {
        return pathString;
      }

      // Pieces that already hold a drive root are left unjoined; all others are combined with the
      // base folder, for example "..\a" under "C:\w\b" normalizes to "C:\w\a".
      if (!pathString.Contains(ourFullPathIndicator))
        pathString = Path.Combine(baseFolder, pathString);

      return normalize ? Path.GetFullPath(pathString) : pathString;
    }
  }
}
