/*
 * Reads a keyed parameter holding a list of paths, asking the entry for its values with
 * OSDependentConstants.PathsSeparators. Empty pieces are dropped, and each remaining piece is
 * converted with the entry's origin. If nothing is left, the parameter has no value rather than an
 * empty list.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Core;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class PathsParameter : KeyedParameterBase<IReadOnlyList<FileSystemPath>>
  {
    public PathsParameter([NotNull] IParametersBag bag, [NotNull] PathConverter pathConverter, [NotNull] params string[] parameterNames)
      : base(bag, entry => TryGetFileSystemPaths(entry, pathConverter), parameterNames)
    {
    }

    private static Maybe<IReadOnlyList<FileSystemPath>> TryGetFileSystemPaths([NotNull] IParametersBagEntry bagEntry, [NotNull] PathConverter pathConverter)
    {
      var stringValues = bagEntry.StringValues(OSDependentConstants.PathsSeparators).Where(s => !StringUtil.IsNullOrEmpty(s)).ToArray();
      return stringValues.Length != 0
        ? new Maybe<IReadOnlyList<FileSystemPath>>(stringValues.Select(p => pathConverter.ConvertPath(p, bagEntry.Origin)).ToArray())
        : Maybe<IReadOnlyList<FileSystemPath>>.None;
    }
  }
}
