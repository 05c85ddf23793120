// Stand-in for the vendor's Ant-style path patterns: '?' one character, '*' any run within one
// folder name, '**' any number of folders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace JetBrains.Util
{
  /// <summary>One segment of a parsed pattern.</summary>
  public sealed class AntWildcard
  {
    public AntWildcard(string pattern) { Pattern = pattern; }
    public string Pattern { get; }
    public bool HasWildcardChars => Pattern.IndexOfAny(new[] { '*', '?' }) >= 0;
  }

  public static class AntPatternUtil
  {
    /// <summary>Splits the pattern on '/' and '\'; a trailing separator gives an empty last segment.</summary>
    public static AntWildcard[] ParsePattern(string pattern, bool caseSensitive, bool allowAbsolute)
    {
      var parts = pattern.Split('/', '\\').ToList();
      if (parts.Count > 0 && parts[0].Length == 0 && pattern.Length > 0) parts.RemoveAt(0);
      return parts.Select(p => new AntWildcard(p)).ToArray();
    }

    internal static Regex ToRegex(string relativePattern)
    {
      var regex = "^";
      var segments = relativePattern.Split('/', '\\');
      for (var i = 0; i < segments.Length; i++)
      {
        var last = i == segments.Length - 1;
        if (segments[i] == "**")
          regex += last ? ".*" : "(?:.*/)?";
        else
          regex += Regex.Escape(segments[i]).Replace(@"\*", "[^/]*").Replace(@"\?", "[^/]") + (last ? "" : "/");
      }
      return new Regex(regex + "$", PlatformUtil.IsRunningUnderWindows ? RegexOptions.IgnoreCase : RegexOptions.None);
    }
  }

  /// <summary>Finds the files below a folder whose relative path matches one of the patterns.</summary>
  public class DirectoryScanner
  {
    public IEnumerable<string> IncludePatterns { get; set; } = new string[0];

    public IEnumerable<FileSystemPath> FindFiles(FileSystemPath root, bool includeDirectories)
    {
      if (!root.ExistsDirectory) return new FileSystemPath[0];
      var regexes = IncludePatterns.Select(AntPatternUtil.ToRegex).ToList();
      var prefix = root.FullPathWithTrailingPathSeparator().Length;
      return Directory.EnumerateFiles(root.FullPath, "*", SearchOption.AllDirectories)
        .Where(file => regexes.Any(r => r.IsMatch(file.Substring(prefix).Replace('\\', '/'))))
        .OrderBy(file => file, StringComparer.Ordinal)
        .Select(FileSystemPath.Parse)
        .ToList();
    }
  }
}
