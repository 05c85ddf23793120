/*
 * Turns the next positional value into a FileSystemPath through PathConverter, always with
 * command-line origin, whereas keyed path parameters pass their entry's own origin.
 */
using JetBrains.Annotations;
using JetBrains.Core;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class NonKeyedPathParameter : NonKeyedParameterBase<FileSystemPath>
  {
    public NonKeyedPathParameter([NotNull] string name, [NotNull] IParametersBag bag, [NotNull] PathConverter pathConverter)
      : base(name, bag, p => TryGetFileSystemPath(p, pathConverter))
    {
    }

    [ItemNotNull]
    private static Maybe<FileSystemPath> TryGetFileSystemPath([CanBeNull] string parameterValue, [NotNull] PathConverter pathConverter)
    {
      // A null or empty string yields no value rather than an empty path, so ValidateHasValue
      // later reports the parameter as not specified.
      return !StringUtil.IsNullOrEmpty(parameterValue)
        ? new Maybe<FileSystemPath>(pathConverter.ConvertPath(parameterValue, ParameterOrigin.CommandLine))
        : Maybe<FileSystemPath>.None;
    }
  }
}
