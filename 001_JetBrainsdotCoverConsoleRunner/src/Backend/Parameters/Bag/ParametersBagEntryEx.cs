/*
 * Helpers that read a bag entry, which is handled here only as an XML or a command-line entry.
 * They return flat value sequences, run per-key callbacks, or build exceptions. Any other entry
 * type produces NotSupportedException. StringValues gives callers one string view of either kind,
 * and Handle keeps the two kinds apart with separate callbacks.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using JetBrains.Annotations;
    using JetBrains.Util;

    internal static class ParametersBagEntryEx
    {
        /// <summary>
        /// Returns the exception instead of throwing it, so callers write "throw
        /// entry.NotSupportedType()" and the branch visibly ends.
        /// </summary>
        public static Exception NotSupportedType(this IParametersBagEntry entry)
        {
            return new NotSupportedException($"Type {entry.GetType().FullName} is not supported here");
        }

        /// <summary>
        /// Throws the ValidationException itself, listing every key quoted and comma-joined. For
        /// example, keys Arguments and TargetArguments give "'Arguments', 'TargetArguments'".
        /// </summary>
        public static Exception SingleValueExpected(this IParametersBagEntry entry)
        {
            var keys = entry.Keys.Select(k => $"'{k}'").AggregateString(", ");
            throw new ValidationException("Only one value expected, but multiple are defined: " + keys);
        }

        /// <summary>
        /// Concatenates the values of all keys in key order, so the aliases of one parameter merge
        /// into one sequence.
        /// </summary>
        public static IEnumerable<XmlNode> Values(this XmlParametersBagEntry entry) => entry.Keys.SelectMany(entry.GetValues);
        public static IEnumerable<string> Values(this CommandLineParametersBagEntry entry) => entry.Keys.SelectMany(entry.GetValues);

        public static void Handle(
            [NotNull] this IParametersBagEntry entry,
            Action<string, string> handleCommandLineEntry,
            Action<string, XmlNode> handleXmlEntry)
        {
            if (entry == null) throw new ArgumentNullException(nameof(entry));

            // Each key's values are processed inside ParameterProcessorEx.Apply with that key. The
            // type check repeats per key, so an unsupported entry throws on the first key.
            foreach (var key in entry.Keys)
            {
                ParameterProcessorEx.Apply(key, () =>
                {
                    switch (entry)
                    {
                        case XmlParametersBagEntry xmlEntry:
                            foreach (var value in xmlEntry.GetValues(key))
                                handleXmlEntry(key, value);
                            break;

                        case CommandLineParametersBagEntry commandLineEntry:
                            foreach (var value in commandLineEntry.GetValues(key))
                                handleCommandLineEntry(key, value);
                            break;

                        default:
                            throw NotSupportedType(entry);
                    }
                });
            }
        }

        public static IEnumerable<string> StringValues(this IParametersBagEntry entry)
        {
            // A null entry gives an empty sequence, so callers that use SingleOrDefault see no
            // value.
            if (entry == null)
                return Enumerable.Empty<string>();

            switch (entry)
            {
                case XmlParametersBagEntry xmlEntry:
                    // XML values become the inner text of each element with surrounding whitespace
                    // trimmed; for example, "<Instance> a </Instance>" yields "a". The trimming
                    // happens lazily, when the sequence is enumerated.
                    return xmlEntry.Values().Select(node => node.InnerText.Trim());

                case CommandLineParametersBagEntry commandLineEntry:
                    return commandLineEntry.Values();

                default:
                    throw NotSupportedType(entry);
            }
        }
    }
}
