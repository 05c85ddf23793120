/*
 * Loads a command's help text from embedded resources and splits it into short text, full text and
 * an optional sample XML configuration. Before the split, each placeholder written as {key} is
 * replaced by a second resource chosen for the current operating system.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands
{
	internal class HelpResource : IHelpResource
	{
		private const string NewLine = "\r\n";
		private const string XmlHeader = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + NewLine;
		private static readonly string[] ourSeparator = new[] { "===" + NewLine };
		private static readonly Regex ourPlatformDependentStringRegex = new Regex(@"\{(.+)\}");

		public HelpResource(string resourceName)
		{
			var text = GetStringFromResource(resourceName);
			// Each {key} becomes the resource "Windows.key" or "Unix.key" under the help
			// namespace. A missing one becomes an empty string and is not logged.
			text = ourPlatformDependentStringRegex.Replace(text, match =>
				{
					var key = match.Groups[1].Value;
					return GetStringFromResource(key, true);
				});
			// Sections are separated by "===" followed by CRLF. At most three are taken, so any
			// further separators stay inside the sample XML. Example: "Usage\r\n===\r\nDetails"
			// gives ShortText "Usage" and FullText "Details", and text with no separator becomes
			// FullText alone.
			var sections = text.Split(ourSeparator, 3, StringSplitOptions.None);
			if (sections.Length < 2)
			{
				ShortText = string.Empty;
				FullText = text.Trim();
				SampleXml = string.Empty;
			}
			else if (sections.Length == 2)
			{
				ShortText = sections[0].Trim();
				FullText = sections[1].Trim();
				SampleXml = string.Empty;
			}
			else
			{
				ShortText = sections[0].Trim();
				FullText = sections[1].Trim();
				SampleXml = XmlHeader + sections[2].Trim();
			}
		}

		public string ShortText { get; }

		public string FullText { get; }

		public string SampleXml { get; }

		/// <summary>
		/// Returns an empty string when the resource is absent or reading fails. Failures are
		/// logged here; absence is not.
		/// </summary>
		public static string GetStringFromResource(Assembly assemblyWithResource, string resourceName)
		{
			try
			{
				using (var stream = assemblyWithResource.GetManifestResourceStream(resourceName))
				{
					if (stream == null)
						return String.Empty;
					using (var textStreamReader = new StreamReader(stream))
						return textStreamReader.ReadToEnd();
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex);
				return String.Empty;
			}
		}

		[NotNull]
		private string GetStringFromResource(string resourceName, bool platformDependent = false)
		{
			var platformString = platformDependent ? PlatformUtil.IsRunningUnderWindows ? "Windows." : "Unix." : string.Empty;
			var result = GetStringFromResource(GetType().Assembly, "JetBrains.dotCover.ConsoleRunner.Resources.ConsoleRunnerHelp." + platformString + resourceName);
			if (string.IsNullOrEmpty(result) && !platformDependent)
				Logger.LogError("Failed to obtain resource {0}", resourceName);
			return result ?? string.Empty;
		}
	}
}
