/*
 * Boolean option "KeepIntermediateData" that defaults to false and follows BoolParameter's parsing
 * rules.
 */
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Standard;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class KeepIntermediateDataParameter : BoolParameter
  {
    public KeepIntermediateDataParameter([NotNull] IParametersBag bag) :
      base(bag, false, "KeepIntermediateData")
    {
    }
  }
}
