/*
 * A single-path parameter. It takes the entry's only string value, optionally rewrites it with the
 * PathConverter relative to the entry's Origin, and parses the result into a FileSystemPath.
 */
#region

using System.Linq;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

#endregion

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Standard
{
  internal class PathParameter : MaybeParameter<FileSystemPath>
  {
    public PathParameter([NotNull] IParametersBag bag, PathConverter pathConverter, params string[] parameterNames) : base(bag, entry => Init(entry, pathConverter), parameterNames)
    {
    }

    private static Common.Util.Maybe<FileSystemPath> Init(IParametersBagEntry entry, PathConverter pathConverter)
    {
      // ReSharper disable once SimpleIntersectionType ReSharper bug
      var value = entry.StringValues().SingleOrDefault();
      // SingleOrDefault throws when the entry has more than one value. A missing or empty value
      // gives Nothing, not an empty path.
      if (value.IsNullOrEmpty())
        return Common.Util.Maybe<FileSystemPath>.Nothing;

      // With no converter, the text is parsed exactly as given.
      if (pathConverter == null)
        return new Common.Util.Maybe<FileSystemPath>(FileSystemPath.Parse(value));

      return new Common.Util.Maybe<FileSystemPath>(FileSystemPath.Parse(pathConverter.ConvertPath(value, entry.Origin)));
    }
  }
}
