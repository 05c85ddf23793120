/*
 * Declares the "Scope" parameter as an AntPathPatternsParameter converted by PathConverter,
 * passing "ScopeEntry" to the base constructor.
 */
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class ScopeParameter : AntPathPatternsParameter
  {
    public ScopeParameter([NotNull] IParametersBag bag, PathConverter pathConverter)
      : base(bag, "ScopeEntry", pathConverter, "Scope")
    {
    }
  }
}
