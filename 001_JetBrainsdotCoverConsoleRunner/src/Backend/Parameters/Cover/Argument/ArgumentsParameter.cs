/*
 * Reads an optional argument string under names chosen by the caller. When an analysis flag, which
 * defaults to true, is on, the value is passed through the path converter together with the
 * entry's origin; otherwise it is kept verbatim.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Cover.Argument
{
    using System.Linq;
    using Backend.Parameters.Bag;
    using Backend.Parameters.Standard;
    using JetBrains.Common.Util;

    internal class ArgumentsParameter : MaybeParameter<string>
    {
        public ArgumentsParameter(IParametersBag bag, PathConverter pathConverter, string[] parameterNames, string[] analyzeParameterNames)
            : base(bag, entry => Init(entry, bag, pathConverter, analyzeParameterNames), parameterNames)
        {
        }

        private static Maybe<string> Init(
            IParametersBagEntry entry, IParametersBag bag,
            PathConverter pathConverter,
            string[] analyzeParameterNames)
        {
            // Only a missing value gives Nothing; an empty string is kept as a value. More than
            // one value makes SingleOrDefault throw.
            var value = entry.StringValues().SingleOrDefault();
            if (value == null)
                return Maybe<string>.Nothing;

            // The analysis flag is read from the bag only when a value exists, so its keys are
            // consumed only in that case.
            var analyzeArgumentsParameter = new BoolParameter(bag, true, analyzeParameterNames);
            return new Maybe<string>(analyzeArgumentsParameter.Value ? pathConverter.ConvertArguments(value, entry.Origin) : value);
        }
    }
}
