/*
 * Reads the SymbolSearchPath or SymbolSearchPaths parameter into a list of symbol locations,
 * returning None when the entry yields no values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Core;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
	internal class SymbolSearchPathsParameter : KeyedParameterBase<IEnumerable<string>>
	{
		private const string SymbolServerPrefix = "srv*";
		private const string SymbolCachePrefix = "cache*";

		public SymbolSearchPathsParameter(IParametersBag bag, PathConverter pathConverter)
			: base(bag, entry => TryGetPaths(entry, pathConverter), "SymbolSearchPath", "SymbolSearchPaths")
		{
		}

		private static Maybe<IEnumerable<string>> TryGetPaths(IParametersBagEntry bagEntry, PathConverter pathConverter)
		{
			// Command-line values are split on the OS path separators, while an XML value is taken
			// as one whole trimmed string.
			var rawPaths = bagEntry.StringValues(OSDependentConstants.PathsSeparators).ToArray();
			if (rawPaths.Length == 0)
				return Maybe<IEnumerable<string>>.None;

			var result = new List<string>();
			foreach (var rawPath in rawPaths)
			{
				// Entries that start with srv* or cache*, in any letter case, are kept as written,
				// with environment variables expanded only when the converter asks for it. Every
				// other entry is converted as a file path for its origin and stored as a full
				// path.
				result.Add(rawPath.StartsWith(SymbolServerPrefix, StringComparison.InvariantCultureIgnoreCase) ||
				           rawPath.StartsWith(SymbolCachePrefix, StringComparison.InvariantCultureIgnoreCase)
					? (pathConverter.ExpandEnvironmentVariables ? Environment.ExpandEnvironmentVariables(rawPath) : rawPath)
					: pathConverter.ConvertPath(rawPath, bagEntry.Origin).FullPath);
			}

			return new Maybe<IEnumerable<string>>(result);
		}
	}
}
