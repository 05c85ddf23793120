/*
 * Parses enum names from command-line values. EnumFlagsParameter combines several names into one
 * flags value, and EnumValuesParser validates each single name for this parameter type and for
 * MultipleValuesEnumParameter.
 */
using System;
using System.Linq;
using JetBrains.Core;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class EnumFlagsParameter<TEnum> : KeyedParameterBase<TEnum> where TEnum : Enum
  {
    /// <summary>
    /// The enum's underlying type is checked when the parameter is constructed, so an unsupported
    /// enum fails before any value is read.
    /// </summary>
    public EnumFlagsParameter(IParametersBag bag, params string[] parameterNames) : base(bag, TryGetValue, parameterNames)
    {
      var underlyingType = Enum.GetUnderlyingType(typeof(TEnum));
      // sbyte, short and ushort enums are rejected here.
      if (underlyingType != typeof(int) && underlyingType != typeof(uint) && underlyingType != typeof(long) && underlyingType != typeof(ulong) && underlyingType != typeof(byte))
        throw new ValidationException("Unsupported enum type: " + typeof(TEnum).FullName);
    }

    private static Maybe<TEnum> TryGetValue(IParametersBagEntry bagEntry)
    {
      // Names may be split by ';', ',' or '|' inside one value and also spread over repeated
      // values, so "A;B" plus "C" gives A, B and C.
      var values = bagEntry.StringValues().SelectMany(s => s.Split(new[] {";", ",", "|"}, StringSplitOptions.RemoveEmptyEntries)).ToArray();
      if (values.Length == 0)
        return Maybe<TEnum>.None;

      // Each name is validated alone, so a combined numeric value is accepted only if it is
      // declared in the enum.
      var flags = values.Select(value => EnumValuesParser.ParseEnumValue(bagEntry.Keys.First(), value, EmptyArray<TEnum>.Instance)).ToArray();
      if (flags.Length == 1)
        return new Maybe<TEnum>(flags[0]);

      // A generic TEnum cannot be ORed directly, so each flag is boxed, unboxed to the underlying
      // integer, ORed, and converted back. With A=1 and B=4, "A,B" gives 5.
      switch (flags[0].GetUnderlyingTypeCode())
      {
        case TypeCode.Byte:
          var byteResult = flags.Aggregate((byte)0, (current, f) => (byte) (current | (byte) (object) f));
          return new Maybe<TEnum>((TEnum) Enum.ToObject(typeof(TEnum), byteResult));
        case TypeCode.Int64:
          var longResult = flags.Aggregate(0L, (current, f) => current | (long) (object) f);
          return new Maybe<TEnum>((TEnum) Enum.ToObject(typeof(TEnum), longResult));
        case TypeCode.UInt64:
          var ulongResult = flags.Aggregate((ulong)0, (current, f) => current | (ulong) (object) f);
          return new Maybe<TEnum>((TEnum) Enum.ToObject(typeof(TEnum), ulongResult));
        case TypeCode.Int32:
          var intResult = flags.Aggregate(0, (current, f) => current | (int) (object) f);
          return new Maybe<TEnum>((TEnum) Enum.ToObject(typeof(TEnum), intResult));
        case TypeCode.UInt32:
          var uintResult = flags.Aggregate(0u, (current, f) => current | (uint) (object) f);
          return new Maybe<TEnum>((TEnum) Enum.ToObject(typeof(TEnum), uintResult));
        // Reached only for underlying types the constructor already rejects.
        default:
          throw new ValidationException("Unsupported enum type: " + typeof(TEnum).FullName);
      }
    }
  }

  internal static class EnumValuesParser
  {
    public static TEnum ParseEnumValue<TEnum>(string key, string value, TEnum[] forbiddenValues) where TEnum : Enum
    {
      try
      {
        // Matching ignores letter case, and Enum.Parse also accepts numeric strings.
        var enumValue = (TEnum)Enum.Parse(typeof(TEnum), value, true);
        // Undeclared numbers and forbidden values are sent to the catch so that they get the same
        // error message.
        if (!Enum.IsDefined(typeof(TEnum), enumValue) || forbiddenValues.Contains(enumValue))
          throw new Exception();

        return enumValue;
      }
      catch
      {
        // The supported list leaves out forbidden values, for example "Supported values: 'A',
        // 'B'".
        var supportedValues = (from TEnum x in Enum.GetValues(typeof(TEnum)) where !forbiddenValues.Contains(x) select $"'{x}'").Join(", ");
        throw new ValidationException($"Can't parse '{key}' value: '{value}'. Supported values: {supportedValues}");
      }
    }
  }
}
