/*
 * Base for positional parameters: during construction it takes the next non-keyed value from the
 * bag and hands it to the subclass's string converter.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Core;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal abstract class NonKeyedParameterBase<TValue> : ParameterBase<TValue>
  {
    protected NonKeyedParameterBase([NotNull] string name, IParametersBag bag, [NotNull] Func<string, Maybe<TValue>> tryGetValueFromString)
      : base(name, bag, b => TryGetValue(b, tryGetValueFromString))
    {
    }

    private static Maybe<TValue> TryGetValue(IParametersBag bag, Func<string, Maybe<TValue>> tryGetValueFromString)
    {
      var nextNonKeyedValue = bag.TryConsumeNextNonKeyed();
      // A null from the bag means no positional value is left; the parameter then has no value and
      // the converter is not called.
      return nextNonKeyedValue == null ? Maybe<TValue>.None : tryGetValueFromString(nextNonKeyedValue);
    }
  }
}
