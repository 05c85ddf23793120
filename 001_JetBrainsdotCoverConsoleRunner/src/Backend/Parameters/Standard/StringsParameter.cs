/*
 * A list-of-strings parameter. Each raw value is split on ';', empty pieces are removed, and the
 * pieces from all values are joined into one collection.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

#endregion

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Standard
{
  internal class StringsParameter : MaybeParameter<IEnumerable<string>>
  {
    public StringsParameter([NotNull] IParametersBag bag, [NotNull] params string[] parameterNames) : base(bag, Split, parameterNames)
    {
    }

    /// <summary>
    /// This method is public and static so that PathsParameter can reuse the same splitting.
    /// </summary>
    public static Common.Util.Maybe<IEnumerable<string>> Split([NotNull] IParametersBagEntry entry)
    {
      // For example, the values "a;b" and ";c" give the pieces a, b and c.
      var strs = entry.StringValues().SelectMany(str => str.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries)).AsCollection();

      // A value made only of separators, such as ";", gives Nothing.
      if (strs.IsEmpty())
        return Common.Util.Maybe<IEnumerable<string>>.Nothing;

      return new Common.Util.Maybe<IEnumerable<string>>(strs);
    }
  }
}
