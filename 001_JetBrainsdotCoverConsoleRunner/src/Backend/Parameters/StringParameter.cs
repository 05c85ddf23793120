/*
 * Reads a keyed parameter with a single string value. Unlike the path parameters it keeps an empty
 * string as a value, so only the optional validator, such as NotEmptyStringValueValidator, can
 * reject it. More than one value throws the entry's single-value error.
 */
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Core;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class StringParameter : KeyedParameterBase<string>
  {
    public StringParameter([NotNull] IParametersBag bag, [CanBeNull] IStringValueValidator validator, [NotNull] params string[] parameterNames)
      : base(bag, entry => TryGetValue(entry, validator), parameterNames)
    {
    }

    private static Maybe<string> TryGetValue([NotNull] IParametersBagEntry bagEntry, [CanBeNull] IStringValueValidator validator)
    {
      var stringValues = bagEntry.StringValues().ToArray();
      if (stringValues.Length == 0)
        return Maybe<string>.None;
      if (stringValues.Length > 1)
        throw bagEntry.SingleValueExpected();
      validator?.Validate(stringValues[0]);
      return new Maybe<string>(stringValues[0]);
    }
  }
}
