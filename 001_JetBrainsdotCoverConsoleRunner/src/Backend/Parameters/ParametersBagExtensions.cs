/*
 * Reads the next unkeyed argument as a path.
 */
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal static class ParametersBagExtensions
  {
    [NotNull]
    public static FileSystemPath TryConsumeNextNonKeyedPath(this IParametersBag bag, PathConverter pathConverter)
    {
      var fileName = bag.TryConsumeNextNonKeyed();
      if (string.IsNullOrEmpty(fileName))
        return FileSystemPath.Empty;
      if (pathConverter != null)
        return pathConverter.ConvertPath(fileName, ParameterOrigin.CommandLine);
      return FileSystemPath.Parse(fileName, FileSystemPathInternStrategy.INTERN);
    }
  }
}
