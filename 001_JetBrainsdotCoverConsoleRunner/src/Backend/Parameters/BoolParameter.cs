/*
 * Reads a keyed boolean parameter. A key with no value means true; otherwise exactly one "true" or
 * "false" is expected.
 */
using System.Linq;
using JetBrains.Core;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class BoolParameter : KeyedParameterBase<bool>
  {
    public BoolParameter(IParametersBag bag, params string[] parameterNames) : base(bag, TryParseValue, parameterNames)
    {
    }

    private static Maybe<bool> TryParseValue(IParametersBagEntry bagEntry)
    {
      var values = bagEntry.StringValues().ToArray();

      if (values.Length == 0)
        return Maybe<bool>.None;
      // Repeating the key, or giving it more than one value, is reported as an error.
      if (values.Length > 1)
        throw bagEntry.SingleValueExpected();
      // A bare switch with an empty value is taken as true.
      if (StringUtil.IsNullOrEmpty(values[0]))
        return new Maybe<bool>(true);

      try
      {
        // bool.Parse accepts "true" or "false" in any letter case, with surrounding whitespace;
        // "yes" or "1" fail.
        return new Maybe<bool>(bool.Parse(values[0]));
      }
      catch (System.Exception e)
      {
        throw new ValidationException("Can't parse '" + bagEntry.Keys.First() + "' value: '" + values[0] + "'", e);
      }
    }
  }
}
