/*
 * Reads a keyed parameter holding a list of enum names. It splits on ';', ',' or '|' the same way
 * as EnumFlagsParameter, but keeps each value separately, in order, and keeps duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Core;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class MultipleValuesEnumParameter<TEnum> : KeyedParameterBase<IReadOnlyList<TEnum>> where TEnum : Enum
  {
    public MultipleValuesEnumParameter(IParametersBag bag, params string[] parameterNames) : base(bag, TryGetEnumValues, parameterNames)
    {
    }

    private static Maybe<IReadOnlyList<TEnum>> TryGetEnumValues(IParametersBagEntry bagEntry)
    {
      var values = bagEntry.StringValues().SelectMany(s => s.Split(new[] {";", ",", "|"}, StringSplitOptions.RemoveEmptyEntries)).ToArray();
      // Only separators or empty text counts as absent.
      if (values.Length == 0)
        return Maybe<IReadOnlyList<TEnum>>.None;

      // Any unknown name fails the whole parameter with EnumValuesParser's error.
      return new Maybe<IReadOnlyList<TEnum>>(values.Select(value => EnumValuesParser.ParseEnumValue(bagEntry.Keys.First(), value, EmptyArray<TEnum>.Instance)).ToArray());
    }
  }
}
