/*
 * Helpers over IParameter that check presence, uniqueness and file-system state, read values with
 * fallbacks, and expand Ant-style path patterns into files. Missing or duplicate values raise
 * ValidationException; missing files or directories and failed directory creation raise
 * CommandExecutionException. GetMatchingFiles groups patterns by their fixed leading directory,
 * then either combines literal names with that directory or scans it with DirectoryScanner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Common.Util;
using JetBrains.Core;
using JetBrains.Util;
using JetBrains.Util.Special;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal static class ParameterExtensions
  {
    public static void ValidateHasValue<TValue>([NotNull] this IParameter<TValue> parameter)
    {
      if (!parameter.HasValue)
        throw new ValidationException("'" + parameter.ParameterName + "' parameter is not specified");
    }

    /// <summary>
    /// Reading Value throws ValidationException first if the parameter is unset.
    /// </summary>
    public static void ValidateFileExists(this IParameter<FileSystemPath> parameter)
    {
      if (!parameter.Value.ExistsFile)
        throw new CommandExecutionException(parameter.ParameterName + ": file does not exist: " + parameter.Value.FullPath);
    }

    public static void ValidateDirectoryExists(this IParameter<FileSystemPath> parameter)
    {
      if (!parameter.Value.ExistsDirectory)
        throw new CommandExecutionException(parameter.ParameterName + ": directory does not exist: " + parameter.Value.FullPath);
    }

    /// <summary>
    /// Creates the parent directory of the path, not the path itself: for "out/report.xml" it
    /// creates "out".
    /// </summary>
    public static void EnsureDirectoryExists(this IParameter<FileSystemPath> parameter)
    {
      parameter.ValidateHasValue();
      EnsureDirectoryExists(parameter.ParameterName, parameter.Value);
    }

    public static void EnsureAllDirectoriesExist(this IParameter<IEnumerable<FileSystemPath>> parameter)
    {
      parameter.ValidateHasValue();
      foreach (var path in parameter.Value)
        EnsureDirectoryExists(parameter.ParameterName, path);
    }

    private static void EnsureDirectoryExists(string parameterName, FileSystemPath path)
    {
      // An existing directory is left alone; a creation failure is rethrown as
      // CommandExecutionException naming the directory.
      if (path.Directory.ExistsDirectory)
        return;
      try
      {
        path.Directory.CreateDirectory();
      }
      catch (Exception ex)
      {
        throw new CommandExecutionException($"Failed to create {parameterName} directory '{path.Directory}'", ex);
      }
    }

    public static void ValidateHasUniqueValues<T>(this IParameter<IEnumerable<T>> parameter)
    {
      parameter.ValidateHasValue();
      // Duplicates are found by comparing the set size with the count: [a, b, a] gives 2 < 3 and
      // fails.
      if (parameter.Value.ToJetHashSet().Count < parameter.Value.Count())
        throw new ValidationException("Parameter '" + parameter.ParameterName + "' contains duplicating values");
    }

    /// <summary>
    /// Returns the fallback instead of throwing when the parameter is unset.
    /// </summary>
    public static TValue GetValueSafe<TValue>(this IParameter<TValue> parameter, TValue defaultValue)
    {
      return parameter.HasValue ? parameter.Value : defaultValue;
    }

    public static TValue GetValueSafe<TValue>(this IParameter<TValue> parameter) => parameter.GetValueSafe(default(TValue));

    public static void IfHasValue<TValue>([NotNull] this IParameter<TValue> parameter, [NotNull] Action<TValue> action)
    {
      if (parameter.HasValue)
        action(parameter.Value);
    }

    private static readonly char[] ourPathPatternWildcards = { '?', '*' };
    public static IReadOnlyList<FileSystemPath> GetMatchingFiles(this AntPathPatternsParameter antPathPatternsParameter)
    {
      // Distinct removes files matched by more than one pattern.
      return GroupAntPatternsByRootDirectory(antPathPatternsParameter.Value)
        .SelectMany(group =>
          {
            var (rootPath, suffixes) = group;
            // Literal names are combined with the root without checking that they exist. If any
            // suffix under a root has '?' or '*', all of that root's suffixes go through the
            // scanner.
            if (!suffixes.Any(suffix => suffix.IndexOfAny(ourPathPatternWildcards) >= 0))
              return suffixes.Select(rootPath.CombineWithShortName);

            var scanner = new DirectoryScanner { IncludePatterns = suffixes };
            return scanner.FindFiles(rootPath, false);
          })
        .Distinct()
        .ToList();
    }

    private static OneToListMap<FileSystemPath, string> GroupAntPatternsByRootDirectory(IEnumerable<string> patterns)
    {
      var result = new OneToListMap<FileSystemPath, string>();
      foreach (var pattern in patterns)
      {
        var parsedPattern = AntPatternUtil.ParsePattern(pattern, false, true);
        if (parsedPattern.Length == 0)
          continue;

        // Trim possible ending slash in ant pattern
        var finalWildCard = parsedPattern[^1];
        // A trailing slash leaves an empty last segment. Replacing it with null turns it into "**"
        // below, so "bin/" gives root "bin" and suffix "**".
        if (finalWildCard != null && string.IsNullOrEmpty(finalWildCard.Pattern))
          parsedPattern[^1] = null;
        // The first segment that is null or holds wildcard characters ends the fixed root
        // directory.
        var firstNotFixedWildcard = parsedPattern.IndexWhere(w => w is null or { HasWildcardChars: true });
        FileSystemPath rootDirectory;
        string suffix;
        switch (firstNotFixedWildcard)
        {
          // Without wildcards the pattern is a plain path: "out/a.dll" gives root "out" and suffix
          // "a.dll".
          case < 0:
            var fsPath = FileSystemPath.Parse(pattern);
            rootDirectory = fsPath.Directory;
            suffix = fsPath.Name;
            break;
          default:
            var directoryName = parsedPattern
              .Take(firstNotFixedWildcard)
              .Select(w => w.Pattern)
              .Join("/");
            // A leading '/' in the pattern is put back in front of the joined segments so that an
            // absolute root stays absolute.
            if (pattern.StartsWith("/"))
              directoryName = "/" + directoryName;
            rootDirectory = FileSystemPath.Parse(directoryName);
            suffix = parsedPattern.Skip(firstNotFixedWildcard).Select(w => w == null ? "**" : w.Pattern).Join("/");
            break;
        }

        result.Add(rootDirectory, suffix);
      }

      return result;
    }
  }
}
