/*
 * Declares a PathsParameter read under the names Output and Outputs, with paths converted by the
 * given PathConverter.
 */
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class OutputsParameter : PathsParameter
  {
    public OutputsParameter([NotNull] IParametersBag bag, PathConverter pathConverter)
      : base(bag, pathConverter, "Output", "Outputs")
    {
    }
  }
}
