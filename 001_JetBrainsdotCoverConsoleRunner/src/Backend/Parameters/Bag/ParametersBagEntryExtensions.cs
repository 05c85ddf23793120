/*
 * Reads values from a parameter bag entry without the caller having to care whether they came from
 * XML or the command line. HandleValues passes each key's values to the handler for the entry's
 * concrete type, and StringValues builds on it to flatten either kind into a list of strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JetBrains.Annotations;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag
{
	internal static class ParametersBagEntryExtensions
	{
		public delegate void XmlValueHandler(string key, XmlNode value);
		public delegate void CommandLineValueHandler(string key, string value);

		public static Exception NotSupportedType(this IParametersBagEntry entry)
		{
			return new NotSupportedException($"Type { entry.GetType().FullName } is not supported here");
		}

		/// <summary>
		/// Throws a ValidationException that lists the entry's keys quoted and comma-separated,
		/// e.g. 'Output', 'o'.
		/// </summary>
		public static Exception SingleValueExpected(this IParametersBagEntry entry)
		{
			var keys = entry.Keys.Select(k => '\'' + k + '\'').AggregateString(", ");
			throw new ValidationException("Only one value expected, but multiple are defined: " + keys);
		}

		public static IEnumerable<XmlNode> Values(this XmlParametersBagEntry entry)
        {
			return entry.Keys.SelectMany(entry.GetValues);
		}

		public static IEnumerable<string> Values(this CommandLineParametersBagEntry entry)
        {
			return entry.Keys.SelectMany(entry.GetValues);
		}

		public static void HandleValues(this IParametersBagEntry entry, CommandLineValueHandler commandLineValueHandler, XmlValueHandler xmlValueHandler)
		{
			foreach (var key in entry.Keys)
			{
				// The type check runs once per key, so an unsupported entry type throws only when
				// it has at least one key.
				switch (entry)
				{
					case XmlParametersBagEntry xmlEntry:
					{
						foreach (var value in xmlEntry.GetValues(key))
							xmlValueHandler.Invoke(key, value);
						break;
					}
					case CommandLineParametersBagEntry cmdLineEntry:
					{
						foreach (var value in cmdLineEntry.GetValues(key))
							commandLineValueHandler.Invoke(key, value);
						break;
					}
					default:
						throw entry.NotSupportedType();
				}
			}
		}

		public static IEnumerable<string> StringValues(this IParametersBagEntry entry,
			[CanBeNull] string[] commandLineSplitters = null,
		   [CanBeNull] string xmlSubItemName = null)
		{
			var result = new List<string>();
			HandleValues(entry, 
				(key, value) =>
			    {
			        // Command-line values are split on the given separators with empty pieces
			        // dropped: splitting "a;b;;c" on ";" yields a, b and c.
			        if (!commandLineSplitters.IsNullOrEmpty())
			            result.AddRange(value.Split(commandLineSplitters, StringSplitOptions.RemoveEmptyEntries));
			        else
			            result.Add(value);
			    },
				(key, value) =>
				{
					// An XML value gives either the whole node text, trimmed, or, when a sub-item
					// name is given, the trimmed text of each child element whose name matches it
					// ignoring case. Other child nodes are skipped.
					if (xmlSubItemName.IsNullOrEmpty())
					{
	                	// Simple node value
						result.Add(value.InnerText.Trim());
					}
					else
					{
						// Take exact sub-node values
						foreach (var subNode in value.ChildNodes.Cast<XmlNode>())
						{
							if (subNode.NodeType == XmlNodeType.Element && String.Equals(subNode.Name, xmlSubItemName, StringComparison.OrdinalIgnoreCase))
								result.Add(subNode.InnerText.Trim());
						}
					}
				});

			return result;
		}
	}
}
