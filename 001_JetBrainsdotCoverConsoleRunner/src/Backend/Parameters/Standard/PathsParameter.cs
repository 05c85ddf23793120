/*
 * A multi-path parameter. It reuses StringsParameter.Split, so values are split on ';' and empty
 * pieces are dropped. Each piece is then optionally converted with the PathConverter relative to
 * the entry's Origin and parsed into a FileSystemPath.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

#endregion

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Standard
{
  internal class PathsParameter : MaybeParameter<IEnumerable<FileSystemPath>>
  {
    public PathsParameter([NotNull] IParametersBag bag,
      [CanBeNull] PathConverter pathConverter,
      [NotNull]
      params string[] parameterNames) : base(bag, entry => Split(entry, pathConverter), parameterNames)
    {
    }

    public static Common.Util.Maybe<IEnumerable<FileSystemPath>> Split(IParametersBagEntry entry, PathConverter pathConverter)
    {
      var stringsValue = StringsParameter.Split(entry);
      // Nothing is returned when no non-empty pieces remain.
      if (!stringsValue.HasValue)
        return Common.Util.Maybe<IEnumerable<FileSystemPath>>.Nothing;

      var strings = stringsValue.Value;

      // Conversion and parsing are deferred Select calls, so they run each time the result is
      // enumerated. For example, "a;b" yields two paths.
      if (pathConverter != null)
        strings = strings.Select(str => pathConverter.ConvertPath(str, entry.Origin));

      return new Common.Util.Maybe<IEnumerable<FileSystemPath>>(strings.Select(str => FileSystemPath.Parse(str)));
    }
  }
}
