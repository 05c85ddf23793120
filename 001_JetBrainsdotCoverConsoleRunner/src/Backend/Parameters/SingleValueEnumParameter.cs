/*
 * Reads a keyed enum parameter that takes at most one value. The value is parsed by
 * EnumValuesParser, using the first key for messages and passing on the listed forbidden values.
 * The short constructor forbids nothing and treats an empty value as absent.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Core;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class SingleValueEnumParameter<TEnum> : KeyedParameterBase<TEnum> where TEnum : Enum
  {
    public SingleValueEnumParameter([NotNull] IParametersBag bag, [NotNull] params string[] parameterNames)
      : this(bag, EmptyArray<TEnum>.Instance, false, parameterNames)
    {
    }

    public SingleValueEnumParameter([NotNull] IParametersBag bag, [NotNull] TEnum[] forbiddenValues, bool emptyValueAllowed, [NotNull] params string[] parameterNames)
      : base(bag, entry => TryGetValue(entry, forbiddenValues, emptyValueAllowed), parameterNames)
    {
    }

    private static Maybe<TEnum> TryGetValue(
      [NotNull] IParametersBagEntry bagEntry, 
      [NotNull] TEnum[] forbiddenValues, 
      bool emptyValueAllowed)
    {
      var stringValues = bagEntry.StringValues().AsArray();
      if (stringValues.Length == 0)
        return Maybe<TEnum>.None;
      if (stringValues.Length > 1)
        throw bagEntry.SingleValueExpected();
      // An empty value becomes default(TEnum), the enum's zero value, when emptyValueAllowed is
      // set; otherwise the parameter has no value.
      if (StringUtil.IsNullOrEmpty(stringValues[0]))
      {
        return emptyValueAllowed ? new Maybe<TEnum>(default(TEnum)) : Maybe<TEnum>.None;
      }
      return new Maybe<TEnum>(
        EnumValuesParser.ParseEnumValue(bagEntry.Keys.First(), stringValues[0], forbiddenValues));
    }
  }
}
