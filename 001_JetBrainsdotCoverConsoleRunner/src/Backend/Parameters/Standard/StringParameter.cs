/*
 * A single-string parameter. An empty value counts as absent, and more than one value makes
 * SingleOrDefault throw.
 */
#region

using System.Linq;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

#endregion

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Standard
{
  internal class StringParameter : MaybeParameter<string>
  {
    public StringParameter([NotNull] IParametersBag bag, [NotNull] params string[] parameterNames) : base(bag, Init, parameterNames)
    {
    }

    private static Common.Util.Maybe<string> Init(IParametersBagEntry entry)
    {
      // ReSharper disable once SimpleIntersectionType ReSharper bug
      var value = entry.StringValues().SingleOrDefault();
      // An empty string gives Nothing, so HasValue is false even though the key was present.
      if (value.IsNullOrEmpty())
        return Common.Util.Maybe<string>.Nothing;

      return new Common.Util.Maybe<string>(value);
    }
  }
}
