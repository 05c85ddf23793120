/*
 * Reads an optional process filter set under "ProcessFilters". XML entries are converted from
 * their element nodes, and command-line entries are parsed from their strings. A set with neither
 * include nor exclude filters counts as absent.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Cover.Argument
{
    using System.Collections.Generic;
    using Backend.Commands.Cover;
    using Backend.Parameters.Bag;
    using Backend.Parameters.Standard;
    using JetBrains.Common.Util;
    using JetBrains.Util;
    using Workspace.Contract.Filtering;

    internal class ProcessFiltersParameter : MaybeParameter<ProcessFilterSet>
    {
        private static readonly IEnumerable<string> ourParameterNames = new[]
        {
            "ProcessFilters"
        };

        public ProcessFiltersParameter(IParametersBag bag)
            : base(bag, Init, ourParameterNames.AsArray())
        {
        }

        private static Maybe<ProcessFilterSet> Init(
            IParametersBagEntry entry)
        {
            ProcessFilterSet processFilterSet;
            switch (entry)
            {
                case XmlParametersBagEntry xmlEntry:
                    processFilterSet = ProcessFiltersXmlConverter.Convert(xmlEntry.Values());
                    break;

                case CommandLineParametersBagEntry commandLineEntry:
                    processFilterSet = ProcessFiltersStringParser.Parse(commandLineEntry.Values());
                    break;

                default:
                    throw entry.NotSupportedType();
            }

            // Both lists empty gives Nothing. So a value that parses to no filters behaves exactly
            // as if the parameter had not been given.
            return processFilterSet.IncludeFilters.IsEmpty() && processFilterSet.ExcludeFilters.IsEmpty()
                ? Maybe<ProcessFilterSet>.Nothing
                : new Maybe<ProcessFilterSet>(processFilterSet);
        }
    }
}
