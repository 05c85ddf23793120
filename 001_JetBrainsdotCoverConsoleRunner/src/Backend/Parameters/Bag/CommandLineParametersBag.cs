/*
 * Holds command-line arguments for parameters to consume. Arguments with a prefix are stored under
 * their key; the others are positional and kept in order. Whatever is left unconsumed can be
 * reported as warnings at the end.
 */
using System.Linq;
using JetBrains.dotCover.ConsoleRunner.CommandLineParser;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag
{
	internal class CommandLineParametersBag : IParametersBag
	{
		private readonly KeyValueConsumableBag<string> myKeyedBag;
		private readonly ConsumableBag<string> myNonKeyedBag;

		public static IParametersBag FromCommandLine(IParsedCommandLine commandLine)
		{
			var keyedBag = new KeyValueConsumableBag<string>();
			var nonKeyedBag = new ConsumableBag<string>();
			foreach (var parsedArgument in commandLine.Arguments)
			{
				// An empty or null prefix marks a positional value such as a bare path. Any other
				// prefix makes the argument a keyed value.
				if (StringUtil.IsNullOrEmpty(parsedArgument.Prefix))
					nonKeyedBag.Add(parsedArgument.Value);
				else
					keyedBag.Add(parsedArgument.Key, parsedArgument.Value);
			}

			return new CommandLineParametersBag(keyedBag, nonKeyedBag);
		}

		public CommandLineParametersBag(KeyValueConsumableBag<string> keyedBag, ConsumableBag<string> nonKeyedBag)
		{
			myKeyedBag = keyedBag ?? new KeyValueConsumableBag<string>();
			myNonKeyedBag = nonKeyedBag ?? new ConsumableBag<string>();
		}

		public IParametersBagEntry TryConsumeKeyed(params string[] keyAliases)
		{
			var values = myKeyedBag.TryConsume(keyAliases);
			// Null means that none of the aliases was given, which lets callers fall back to other
			// sources.
			return !values.IsEmpty() ? new CommandLineParametersBagEntry(values) : null;
		}

		public string TryConsumeNextNonKeyed()
		{
			string value;
			return myNonKeyedBag.TryConsume(out value) ? value : null;
		}

		public void MarkAllAsConsumed()
		{
			myNonKeyedBag.MarkAllAsConsumed();
			myKeyedBag.MarkAllAsConsumed();
		}

		public void ReportUnusedParameters(IMessageWriter messageWriter)
		{
			// Keyed leftovers are reported by their key, and positional leftovers by their value.
			foreach (var unused in myKeyedBag.GetNotConsumed().Concat(myNonKeyedBag.GetNotConsumed()))
				messageWriter.WriteStatusMessage(Status.Warning, "Not used command line parameter: '" + unused + "'");
		}
	}
}
