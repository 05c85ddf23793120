/*
 * Reads a keyed parameter holding one path. Empty strings are dropped first, so an entry with only
 * empty values counts as absent; more than one non-empty value throws the entry's single-value
 * error. The path is converted with the entry's own origin.
 */
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Core;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class PathParameter : KeyedParameterBase<FileSystemPath>
  {
    public PathParameter([NotNull] IParametersBag bag, [NotNull] PathConverter pathConverter, [NotNull] params string[] parameterNames)
      : base(bag, entry => TryGetFileSystemPath(entry, pathConverter), parameterNames)
    {
    }

    private static Maybe<FileSystemPath> TryGetFileSystemPath([NotNull] IParametersBagEntry bagEntry, [NotNull] PathConverter pathConverter)
    {
      var stringValues = bagEntry.StringValues().Where(s => !StringUtil.IsNullOrEmpty(s)).ToArray();
      if (stringValues.Length == 0)
        return Maybe<FileSystemPath>.None;
      if (stringValues.Length > 1)
        throw bagEntry.SingleValueExpected();
      return new Maybe<FileSystemPath>(pathConverter.ConvertPath(stringValues[0], bagEntry.Origin));
    }
  }
}
