/*
 * Parses a single non-negative whole number of seconds into a TimeSpan.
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
  internal class SecondsParameter : MaybeParameter<TimeSpan>
  {
    public SecondsParameter([NotNull] IParametersBag bag, [NotNull] params string[] parameterNames) : base(bag, entry => Parse(entry), parameterNames)
    {
    }

    private static Common.Util.Maybe<TimeSpan> Parse(IParametersBagEntry entry)
    {
      var strs = entry.StringValues().AsCollection();

      if (strs.IsEmpty())
        return Common.Util.Maybe<TimeSpan>.Nothing;

      if (strs.Count > 1)
        throw entry.SingleValueExpected();

      var str = strs.Single();
      // int.Parse throws on text that is not an integer, such as "1.5". For example, "30" becomes
      // a TimeSpan of 30 seconds.
      var value = int.Parse(str);
      // Zero is allowed. Only negative values are rejected.
      if (value < 0)
        throw new Exception("Value can't be less than zero");

      return new Common.Util.Maybe<TimeSpan>(TimeSpan.FromSeconds(value));
    }
  }
}
