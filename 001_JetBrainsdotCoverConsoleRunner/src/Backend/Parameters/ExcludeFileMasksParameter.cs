/*
 * Reads the "ExcludeFileMasks" parameter as a list of masks, passing the OS-dependent path
 * separators and the element name "Mask" to StringValues.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Core;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class ExcludeFileMasksParameter : KeyedParameterBase<IEnumerable<string>>
  {
    public ExcludeFileMasksParameter([NotNull] IParametersBag bag) : base(bag, TryGetValues, "ExcludeFileMasks")
    {
    }

    private static Maybe<IEnumerable<string>> TryGetValues(IParametersBagEntry bagEntry)
    {
      var values = bagEntry
        .StringValues(OSDependentConstants.PathsSeparators, "Mask")
        .Where(s => !StringUtil.IsNullOrEmpty(s))
        .ToArray();
      // Blank masks are dropped, and when none remain the parameter reports no value instead of an
      // empty list.
      return values.Length != 0 ? new Maybe<IEnumerable<string>>(values) : Maybe<IEnumerable<string>>.None;
    }
  }
}
