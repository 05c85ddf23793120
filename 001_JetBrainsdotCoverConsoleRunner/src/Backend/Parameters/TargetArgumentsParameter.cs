/*
 * Reads the target arguments as a single string. When asked to, it rewrites paths inside that
 * string through the path converter, according to the origin of the value.
 */
using System.Linq;
using JetBrains.Core;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
	internal class TargetArgumentsParameter : KeyedParameterBase<string>
	{
		public TargetArgumentsParameter(IParametersBag bag, bool analyzeArguments, PathConverter pathConverter, params string[] parameterNames)
			: base(bag, entry => TryGetProcessedValue(entry, analyzeArguments, pathConverter), parameterNames)
		{
		}

		private static Maybe<string> TryGetProcessedValue(IParametersBagEntry bagEntry,
			bool analyzeArguments, PathConverter pathConverter)
		{
			var values = bagEntry.StringValues().ToArray();

			if (values.Length == 0)
				return Maybe<string>.None;

			// Several values, for example one under each of two aliases, raise a
			// ValidationException. An empty value counts as not given.
			if (values.Length > 1)
				throw bagEntry.SingleValueExpected();

			if (values[0].IsEmpty())
				return Maybe<string>.None;

			return new Maybe<string>(analyzeArguments 
				? pathConverter.ConvertPathsInTargetArguments(values[0], bagEntry.Origin) 
				: values[0]);
		}
	}
}
