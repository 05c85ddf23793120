/*
 * Reads an optional string under the key "Instance" from a parameter bag. An absent or empty value
 * becomes Nothing instead of an error.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Instance
{
    using System.Collections.Generic;
    using System.Linq;
    using Backend.Parameters.Bag;
    using Backend.Parameters.Standard;
    using JetBrains.Common.Util;
    using JetBrains.Util;

    internal class InstanceParameter : MaybeParameter<string>
    {
        public static readonly IEnumerable<string> ParameterNames = new[]
        {
            "Instance"
        };

        public InstanceParameter(IParametersBag bag) : base(bag, Init, ParameterNames.AsArray())
        {
        }

        /// <summary>
        /// Public so that other code can apply the same rule: a null or empty string throws
        /// ValidationException.
        /// </summary>
        public static void ValidateInstanceValue(string instance)
        {
            if (string.IsNullOrEmpty(instance))
                throw new ValidationException("Instance can not be empty");
        }

        private static Maybe<string> Init(IParametersBagEntry entry)
        {
            // With no value, SingleOrDefault yields null, which gives Nothing. With more than one
            // value, it throws InvalidOperationException.
            var instance = entry.StringValues().SingleOrDefault();
            if (string.IsNullOrEmpty(instance))
                return Maybe<string>.Nothing;

            ValidateInstanceValue(instance);
            return new Maybe<string>(instance);
        }
    }
}
