/*
 * Combines an XML configuration file with the command-line bag, so keyed parameters can come from
 * either source. Each element directly under the root becomes a keyed entry named after the
 * element, while positional values come only from the command line. Marking values consumed and
 * reporting unused ones both cover both sources.
 */
using System;
using System.Xml;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.ConsoleRunner.CommandLineParser;
using JetBrains.dotCover.Shared.Utils;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag
{
	internal class XmlAndCommandLineParametersBag : IParametersBag
	{
		private readonly IParametersBag myCommandLineParametersBag;
		private readonly KeyValueConsumableBag<XmlNode> myEntries = new KeyValueConsumableBag<XmlNode>();

		public XmlAndCommandLineParametersBag(IParametersBag commandLineParametersBag, FileSystemPath xmlConfigurationFile, CommandExecutionContext context)
		{
			myCommandLineParametersBag = commandLineParametersBag;

			// A missing file raises CommandExecutionException. Unreadable XML or a missing root
			// element raises ValidationException.
			if (!xmlConfigurationFile.ExistsFile)
				throw new CommandExecutionException($"Configuration file '{xmlConfigurationFile.FullPath}' not found");

			var xmlDocument = new XmlDocument();
			// With no resolver set, external DTDs and entities referenced by the file are not
			// fetched.
			xmlDocument.XmlResolver = null;

			try
			{
			    xmlDocument.Load(xmlConfigurationFile.FullPath);
			}
			catch (Exception ex)
			{
				throw new ValidationException("Failed to parse XML parameters", ex);
			}

	        var rootElement = xmlDocument.DocumentElement;
			if (rootElement == null)
				throw new ValidationException("Incorrect configuration file format");

			if (context.MessageWriter != null)
				context.MessageWriter.WriteInternalMessage($"Configuration:\n{xmlDocument.ToFormattedString()}");

			foreach (XmlNode node in rootElement.ChildNodes)
			{
				// Comments, text and other non-element children are ignored. Repeated elements
				// with the same name collect as several values under one case-insensitive key.
				if (node.NodeType == XmlNodeType.Element)
					myEntries.Add(GetKey(node), node);
			}
		}

		private static string GetKey(XmlNode node)
		{
			return node.Name;
		}

		public IParametersBagEntry TryConsumeKeyed(params string[] keyAliases)
		{
			// Ensure command line parameters always replacing XML ones
			var commandLineEntry = myCommandLineParametersBag.TryConsumeKeyed(keyAliases);
			// Both sources are consumed before one is chosen, so an XML value overridden by a
			// command-line one is not later reported as unused.
			var values = myEntries.TryConsume(keyAliases);
			if (commandLineEntry != null)
				return commandLineEntry;

			return values.Count > 0 ? new XmlParametersBagEntry(values) : null;
		}

		public string TryConsumeNextNonKeyed()
		{
			return myCommandLineParametersBag.TryConsumeNextNonKeyed();
		}

		public void MarkAllAsConsumed()
		{
			myCommandLineParametersBag.MarkAllAsConsumed();
			myEntries.MarkAllAsConsumed();
		}

		public void ReportUnusedParameters(IMessageWriter messageWriter)
		{
			myCommandLineParametersBag.ReportUnusedParameters(messageWriter);
			foreach (var unused in myEntries.GetNotConsumed())
				messageWriter.WriteStatusMessage(Status.Warning, "Not used XML parameter: '" + unused + "'");
		}
	}
}
