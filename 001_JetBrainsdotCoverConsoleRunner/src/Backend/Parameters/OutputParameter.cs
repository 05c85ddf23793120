/*
 * Declares the output PathParameter, read under the names Output, OutputSnapshot, OutputDescriptor
 * and OutputFile and converted through the given PathConverter.
 */
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class OutputParameter : PathParameter
  {
    public OutputParameter([NotNull] IParametersBag bag, [NotNull] PathConverter pathConverter)
      : base(bag, pathConverter, "Output", "OutputSnapshot", "OutputDescriptor", "OutputFile")
    {
    }
  }
}
