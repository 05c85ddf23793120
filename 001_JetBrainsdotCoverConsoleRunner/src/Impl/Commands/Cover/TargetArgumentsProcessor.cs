/*
 * Rewrites relative paths as absolute ones, either in a single path or inside a target's argument
 * string. ProcessArgumentsString cuts the argument string at spaces, '=' and ':' outside double
 * quotes, passes each piece to a converter and rebuilds the string with the original separators.
 * ProcessValue strips and restores quotes around a piece. PerformConversion decides whether a
 * piece is converted and resolves it against the base folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using JetBrains.Annotations;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Cover
{
  static internal class TargetArgumentsProcessor
  {
    private const char UnsplittableBlockSeparator = '"';
    private static readonly char[] Separators = new[] {' ', '=', ':', UnsplittableBlockSeparator};

    private static readonly string[] RelativePathIndicators = new[] {@".\", @"..\", @"./", @"../"};
    /// <summary>
    /// Volume separator followed by directory separator, which is ":\" on Windows; it marks a
    /// rooted path.
    /// </summary>
    private static readonly string FullPathIndicator = string.Concat(string.Empty, Path.VolumeSeparatorChar,
                                                                     Path.DirectorySeparatorChar);

    static private string ProcessArgumentsString([NotNull] string sourceString, [NotNull] Func<string, string> processor)
    {
      if (sourceString == null)
      {
        throw new ArgumentNullException("sourceString");
      }
      if (processor == null)
      {
        throw new ArgumentNullException("processor");
      }

      var sb = new StringBuilder();
      int blockSeparatorCount = 0;
      int startIndex = 0;
      int searchIndex = 0;
      while (true)
      {
        int nextIndex = sourceString.IndexOfAny(Separators, searchIndex);

        // When the separator found begins the full-path indicator, such as the colon in C:\, the
        // search moves on so the drive colon does not split the path.
        if (nextIndex > -1 && nextIndex + 1 < sourceString.Length && sourceString.Substring(nextIndex, 2) == FullPathIndicator)
        {
          nextIndex = sourceString.IndexOfAny(Separators, nextIndex + 1);          
        }

        if (nextIndex == -1)
        {
          ProcessValue(sourceString, startIndex, sourceString.Length, processor, sb);
          break;
        }

        // Quotes are not split points; they are counted instead. While the count is odd, any
        // separator found is inside a quoted block and is skipped, and the count resets after each
        // split. For "a b", the space falls between the first and second quote, so the whole
        // quoted text is one piece.
        if (sourceString[nextIndex] == UnsplittableBlockSeparator)
        {
          blockSeparatorCount++;
          searchIndex = nextIndex + 1;
          continue;
        }

        if (blockSeparatorCount % 2 == 1)
        {
          searchIndex = nextIndex + 1;
          continue;
        }

        // Example with base C:\w on Windows: /out:..\a.txt splits at the colon into /out and
        // ..\a.txt. /out has no relative marker and is kept, while the other piece becomes
        // C:\a.txt, giving /out:C:\a.txt.
        ProcessValue(sourceString, startIndex, nextIndex, processor, sb);
        sb.Append(sourceString[nextIndex]);

        startIndex = searchIndex = nextIndex + 1;
        blockSeparatorCount = 0;
      }
      return sb.ToString();
    }

    private static void ProcessValue(string sourceString, int startIndex, int endIndex,
                                     Func<string, string> processor, StringBuilder result)
    {
      // A piece wrapped in quotes is converted without them and then requoted, so a quoted "..\x"
      // comes back as a quoted absolute path.
      if (endIndex - startIndex >= 2 && sourceString[startIndex] == '"' && sourceString[endIndex - 1] == '"')
      {
        result.Append('"');
        result.Append(processor.Invoke(sourceString.Substring(startIndex + 1, endIndex - startIndex - 2)));
        result.Append('"');
        return;
      }

      result.Append(processor.Invoke(sourceString.Substring(startIndex, endIndex - startIndex)));
    }

    static private string PerformConversion(string pathString, string baseFolder, bool inArguments)
    {
      // Inside arguments, only pieces containing .\, ..\, ./ or ../ are converted; a lone path
      // from ConvertRelativePathToAbsolute is always resolved.
      if (inArguments && !RelativePathIndicators.Any(pathString.Contains))
      {
        return pathString;
      }

      // A path that already holds the full-path indicator is only normalized by GetFullPath and is
      // not joined to the base folder.
      if (!pathString.Contains(FullPathIndicator))
      {
        pathString = Path.Combine(baseFolder, pathString);
      }

      return Path.GetFullPath(pathString);
    }


    static public string ConvertRelativePathsToAbsoluteInArgumentsString(
      [NotNull] string argumentsString,
      [NotNull] string baseFolder)
    {
      if (argumentsString == null)
      {
        throw new ArgumentNullException("argumentsString");
      }
      if (baseFolder == null)
      {
        throw new ArgumentNullException("baseFolder");
      }
      return ProcessArgumentsString(argumentsString, source => PerformConversion(source, baseFolder, true));
    }

    static public string ConvertRelativePathToAbsolute(
      [NotNull] string pathString,
      [NotNull] string baseFolder)
    {
      if (pathString == null)
      {
        throw new ArgumentNullException("pathString");
      }
      if (baseFolder == null)
      {
        throw new ArgumentNullException("baseFolder");
      }
      return PerformConversion(pathString, baseFolder, false);
    }
  }
}
