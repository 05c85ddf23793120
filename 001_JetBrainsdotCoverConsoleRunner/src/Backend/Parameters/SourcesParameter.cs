/*
 * Declares an AntPathPatternsParameter under Source, Sources and SourceDescriptor, passing null
 * where ScopeParameter passes "ScopeEntry".
 */
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class SourcesParameter : AntPathPatternsParameter
  {
    public SourcesParameter([NotNull] IParametersBag bag, PathConverter pathConverter)
      : base(bag, null, pathConverter, "Source", "Sources", "SourceDescriptor")
    {
    }
  }
}
