/*
 * Reads a keyed parameter whose value is a list of path patterns. Values are split on the OS path
 * separators or taken from XML sub-items named xmlSubItemName. Empty pieces are dropped, and each
 * pattern is converted by the PathConverter relative to where the entry came from.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Core;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class AntPathPatternsParameter : KeyedParameterBase<IEnumerable<string>>
  {
    public AntPathPatternsParameter(IParametersBag bag, string xmlSubItemName, PathConverter pathConverter,
      params string[] parameterNames) : base(
      bag, entry => TryGetAntPathPatterns(entry, xmlSubItemName, pathConverter), parameterNames)
    {
    }

    private static Maybe<IEnumerable<string>> TryGetAntPathPatterns(IParametersBagEntry bagEntry, string xmlSubItemName, PathConverter pathConverter)
    {
      var fileNamePatterns = bagEntry.StringValues(OSDependentConstants.PathsSeparators, xmlSubItemName).Where(s => !StringUtil.IsNullOrEmpty(s)).ToArray();
      // If only empty pieces remain the parameter counts as absent rather than as an empty list.
      if (fileNamePatterns.Length == 0)
        return Maybe<IEnumerable<string>>.None;

      return new Maybe<IEnumerable<string>>(fileNamePatterns
        .Select(pattern => pathConverter.ConvertPathWithWildcards(pattern, bagEntry.Origin)).ToArray());
    }
  }
}
