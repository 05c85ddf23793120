/*
 * Declares a PathParameter read under the names Source and SourceDescriptor, with the path
 * converted by the given PathConverter.
 */
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class SourceParameter : PathParameter
  {
    public SourceParameter([NotNull] IParametersBag bag, PathConverter pathConverter)
      : base(bag, pathConverter, "Source", "SourceDescriptor")
    {
    }
  }
}
