/*
 * Parses the single bag value of a parameter into a member of the enum type T. Parsing runs inside
 * the base constructor, and the enum-type check runs after it. An unparsable value, or a number
 * with no matching member, is reported with the list of supported values.
 */
#region

using System;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

#endregion

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Standard
{
  internal class EnumParameter<T> : MaybeParameter<T>
  {
    public EnumParameter([NotNull] IParametersBag bag, [NotNull] params string[] parameterNames) : base(bag, Init, parameterNames)
    {
      if (!typeof(T).IsEnum)
        throw new NotSupportedException($"{typeof(T).Name} type is not an enum");
    }

    private static Exception UnsupportedValue(string key, string value)
    {
      // Builds the list of supported values, each one quoted and joined with ", ", for example
      // 'A', 'B'.
      var supportedValues = CollectionUtil.AggregateString(Enum.GetValues(typeof(T)).Cast<T>(), ", ", (builder, s) => builder.AppendFormat("'{0}'", s));
      return new ValidationException($"Can't parse '{key}' value: '{value}'. Supported values: {supportedValues}");
    }

    private static Common.Util.Maybe<T> Init(IParametersBagEntry entry)
    {
      var strs = entry.StringValues().AsCollection();

      if (strs.IsEmpty())
        return Common.Util.Maybe<T>.Nothing;

      // Giving the key more than one value is an error, not a choice of the first value.
      if (strs.Count > 1)
        throw entry.SingleValueExpected();

      var key = entry.Keys.First();
      var stringValue = strs.Single();

      try
      {
        // Enum.Parse also accepts numeric strings. For example, "7" parses even when no member has
        // the value 7, so IsDefined is needed to reject it.
        var value = (T)Enum.Parse(typeof(T), stringValue);
        if (!Enum.IsDefined(typeof(T), value))
          throw UnsupportedValue(key, stringValue);

        return new Common.Util.Maybe<T>(value);
      }
      catch
      {
        // Any failure in the try block, including the ValidationException thrown above, is
        // replaced by a new exception with the same message.
        throw UnsupportedValue(key, stringValue);
      }
    }
  }
}
