/*
 * A string parameter that must not be empty; the validator reports errors under the first
 * parameter name.
 */
using System.Linq;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class InstanceIdParameter : StringParameter
  {
    public InstanceIdParameter(IParametersBag bag, params string[] parameterNames) : base(bag, new NotEmptyStringValueValidator(parameterNames.First()), parameterNames)
    {
    }
  }
}
