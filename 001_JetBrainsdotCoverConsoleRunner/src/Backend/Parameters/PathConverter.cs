/*
 * Resolves user-supplied paths, wildcard path patterns and path-like tokens inside target
 * arguments into absolute form. Path and pattern conversion optionally expand environment
 * variables, and they log whenever the result differs from the input. Relative values resolve
 * against a base directory chosen by their origin: the startup directory for the command line, and
 * the XML file directory for any other origin. SetXmlFileDirectory must therefore be called before
 * converting values that do not come from the command line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class PathConverter
  {
    [NotNull] private static readonly char[] ourWildcards = {'*', '?'};
    [NotNull] private static readonly char[] ourKeyValueSeparators = {':', '='};
    /// <summary>
    /// Windows accepts both slash kinds as path separators; other platforms accept only '/'.
    /// </summary>
    [NotNull] private static readonly ISet<char> ourPathSeparators =
      PlatformUtil.IsRunningUnderWindows ? new JetHashSet<char> {'\\', '/'} : new JetHashSet<char> {'/'};
    /// <summary>
    /// Prefixes that mark a target argument, or the value after its key, as a relative path.
    /// </summary>
    [NotNull] private static readonly string[] ourRelativePathIndicators = PlatformUtil.IsRunningUnderWindows
                                                                           ? new[] {@"./", @"../", @".\", @"..\"}
                                                                           : new[] {@"./", @"../"};
    [NotNull] private readonly ILogger myLogger;

    [NotNull]
    private readonly FileSystemPath myStartupDirectory;

    /// <summary>
    /// Base directory for values that do not come from the command line; it stays null until
    /// SetXmlFileDirectory runs.
    /// </summary>
    [CanBeNull]
    private FileSystemPath myXmlFileDirectory;

    public PathConverter([NotNull] FileSystemPath startupDirectory, bool expandEnvironmentVariables)
    {
      myLogger = Logger.GetLogger(GetType());
      myStartupDirectory = startupDirectory;
      ExpandEnvironmentVariables = expandEnvironmentVariables;
    }

    public bool ExpandEnvironmentVariables { get; }

    [NotNull]
    public FileSystemPath ConvertPath(string parameterValue, ParameterOrigin parameterOrigin)
    {
      var expandedPath = ExpandEnvironmentVariables ? Environment.ExpandEnvironmentVariables(parameterValue) : parameterValue;

      var result = MakeAbsolutePath(FileSystemPath.Parse(expandedPath, FileSystemPathInternStrategy.INTERN), parameterOrigin);

      // The comparison is against the raw input, so environment variable expansion alone also
      // triggers the log line.
      if (!Equals(parameterValue, result.FullPath))
        myLogger.Info($"Path '{parameterValue}' converted to '{result}'");

      return result;
    }
    
    [NotNull]
    public string ConvertPathWithWildcards([NotNull] string parameterValue, ParameterOrigin parameterOrigin)
    {
      var expandedPath = ExpandEnvironmentVariables ? Environment.ExpandEnvironmentVariables(parameterValue) : parameterValue;

      string result;
      var wildcardIndex = expandedPath.IndexOfAny(ourWildcards);
      if (wildcardIndex < 0)
      {
        result = MakeAbsolutePath(FileSystemPath.Parse(expandedPath, FileSystemPathInternStrategy.INTERN), parameterOrigin)
          .FullPath;
      }
      else
      {
        // Only the part before the first wildcard is resolved. Example on Windows with startup
        // directory C:\work: in "src\**\*.cs" the first wildcard is at index 4 and the last
        // separator before it at index 3. The prefix "src\" becomes C:\work\src\FakeFileName, and
        // its directory plus "**\*.cs" gives "C:\work\src\**\*.cs".
        var indexOfPathDivider = expandedPath.Substring(0, wildcardIndex).LastIndexOfAny(ourPathSeparators.ToArray());
        if (indexOfPathDivider < 0)
        {
          // With no separator before the wildcard, the whole pattern is appended after a trailing
          // separator to the absolute path MakeAbsolutePath returns for FileSystemPath.Empty.
          result = MakeAbsolutePath(FileSystemPath.Empty, parameterOrigin).FullPathWithTrailingPathSeparator()
                   + expandedPath;
        } 
        else
        {
          var patternWildcard = expandedPath.Substring(indexOfPathDivider + 1);
          // A placeholder file name turns the separator-terminated prefix into a parseable file
          // path, and taking its Directory drops the placeholder again.
          var pathWithFakeFileName = expandedPath.Substring(0, indexOfPathDivider + 1) + "FakeFileName";

          result = MakeAbsolutePath(FileSystemPath.Parse(pathWithFakeFileName, FileSystemPathInternStrategy.INTERN), parameterOrigin)
                     .Directory.FullPathWithTrailingPathSeparator() + patternWildcard;
        }
      }

      if (!Equals(parameterValue, result))
        myLogger.Info($"Path pattern '{parameterValue}' converted to '{result}'");

      return result;
    }

    /// <summary>
    /// Rewrites one argument only when the argument, or the value after its first ':' or '=',
    /// starts with a relative-path indicator. For example, "/out:./r.xml" keeps "/out:" and gets
    /// the absolute form of "./r.xml". Any other argument is returned unchanged, and no environment
    /// variables are expanded here.
    /// </summary>
    [NotNull]
    public string ConvertPathInSingleTargetArgument([NotNull] string arg, ParameterOrigin origin)
    {
      var pathCandidate = string.Empty;
      var keyPrefix = string.Empty;

      if (ourRelativePathIndicators.Any(arg.StartsWith))
      {
        pathCandidate = arg;
      }
      else
      {
        var separatorIndex = arg.IndexOfAny(ourKeyValueSeparators);
        if (separatorIndex >= 0)
        {
          var value = arg.Substring(separatorIndex + 1);
          if (ourRelativePathIndicators.Any(value.StartsWith))
          {
            pathCandidate = value;
            keyPrefix = arg.Substring(0, separatorIndex + 1);
          }
        }
      }

      var path = FileSystemPath.TryParse(pathCandidate, FileSystemPathInternStrategy.INTERN);
      return path.IsEmpty
             ? arg
             : keyPrefix + path.MakeAbsoluteBasedOn(GetBaseDirectory(origin)).FullPath;
    }

    [NotNull]
    public string ConvertPathsInTargetArguments([NotNull] string targetArguments, ParameterOrigin origin)
    {
      // Splits the command line into arguments, converts each one, re-quotes it where needed and
      // joins them with single spaces. Because quoting and spacing are rebuilt, the result may
      // differ from the input, and be logged, even when no path changed.
      var result = CommandLineUtil.ToArray(targetArguments)
        .Select(arg => CommandLineUtil.QuoteIfNeeded(ConvertPathInSingleTargetArgument(arg, origin)))
        .Join(" ");

      if (!Equals(targetArguments, result))
        myLogger.Info($"TargetArguments '{targetArguments}' converted to '{result}'");

      return result;
    }

    /// <summary>
    /// Absolute paths pass through unchanged. A path relative to the drive root takes the base
    /// directory's drive, so "\tools" with base C:\work becomes "C:\tools". Any other relative path
    /// is combined with the base directory.
    /// </summary>
    [NotNull]
    private FileSystemPath MakeAbsolutePath([NotNull] FileSystemPath path, ParameterOrigin parameterOrigin)
    {
      if (path.IsAbsolute)
        return path;

      return path.IsRelativeToDriveRoot()
               ? FileSystemPath.Parse(
                 $"{GetBaseDirectory(parameterOrigin).GetDriveName()}{FileSystemDefinition.VolumeSeparatorChar}{path.FullPath}",
                 FileSystemPathInternStrategy.INTERN)
               : path.MakeAbsoluteBasedOn(GetBaseDirectory(parameterOrigin));
    }

    [NotNull]
    private FileSystemPath GetBaseDirectory(ParameterOrigin parameterOrigin)
    {
      // Only ParameterOrigin.CommandLine maps to the startup directory. Every other origin needs
      // the XML file directory and throws ApplicationException while it is unset.
      if (parameterOrigin == ParameterOrigin.CommandLine)
        return myStartupDirectory;
      else
      {
        if (myXmlFileDirectory == null)
          throw new ApplicationException("XML file directory is not specified");
        return myXmlFileDirectory;
      }
    }

    public void SetXmlFileDirectory([NotNull] FileSystemPath directory)
    {
      // The directory is asserted absolute because it serves as the base for resolving relative
      // values.
      directory.AssertIsAbsolute();
      myXmlFileDirectory = directory;
    }
  }
}
