/*
 * Reads a keyed timeout given in whole seconds: "30" becomes 30 seconds, and "0" gives
 * TimeSpan.Zero.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Core;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class TimeoutParameter : KeyedParameterBase<TimeSpan>
  {
    public TimeoutParameter([NotNull] IParametersBag bag, [NotNull] params string[] parameterNames)
      : base(bag, TryParseValue, parameterNames)
    {
    }

    private static Maybe<TimeSpan> TryParseValue(IParametersBagEntry bagEntry)
    {
      var stringValues = bagEntry.StringValues().ToArray();
      if (stringValues.Length == 0)
        return Maybe<TimeSpan>.None;
      if (stringValues.Length > 1)
        throw bagEntry.SingleValueExpected();
      // Non-numeric text makes int.Parse throw, which ParameterBase wraps into a
      // ValidationException naming the parameter; negative numbers are rejected directly below.
      var result = int.Parse(stringValues[0]);
      if (result < 0)
        throw new ValidationException("Value can't be less than zero");

      return new Maybe<TimeSpan>(TimeSpan.FromSeconds(result));
    }
  }
}
