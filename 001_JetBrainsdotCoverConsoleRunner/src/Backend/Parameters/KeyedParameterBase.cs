/*
 * Adapts a parser for one bag entry into a ParameterBase. It takes the entry matching any of the
 * given names and parses it, using the first name as the parameter's name.
 */
using System;
using System.Linq;
using JetBrains.Core;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal abstract class KeyedParameterBase<TValue> : ParameterBase<TValue>
  {
    protected KeyedParameterBase(IParametersBag bag, Func<IParametersBagEntry, Maybe<TValue>> tryGetValueFromBagEntry,
      params string[] parameterNames) :
        base(parameterNames.First(), bag, parametersBag => TryGetValue(parametersBag, tryGetValueFromBagEntry, parameterNames))
    {
    }

    private static Maybe<TValue> TryGetValue(IParametersBag bag, Func<IParametersBagEntry, Maybe<TValue>> tryGetValueFromBagEntry, string[] parameterNames)
    {
      var bagEntry = bag.TryConsumeKeyed(parameterNames);
      // With no matching entry the parser is not called and the parameter reads as absent.
      if (bagEntry == null)
        return Maybe<TValue>.None;

      return tryGetValueFromBagEntry(bagEntry);
    }
  }
}
