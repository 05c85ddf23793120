/*
 * Loads a help text embedded in this assembly and splits it into short help, full help and sample
 * XML at "===" lines. A missing or unreadable resource is logged and treated as empty text.
 */
using System;
using System.IO;
using System.Reflection;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Commands;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands
{
  public class HelpResource : IHelpResource
  {
    public string ShortText { get; private set; }
    public string FullText { get; private set; }
    public string SampleXml { get; private set; }

    /// <summary>
    /// Built from constants, so it is complete even though it is declared before them.
    /// </summary>
    private static readonly string[] Separator = new string[] {SectionSeparator + NewLine};

    private const string NewLine = "\r\n";
    private const string SectionSeparator = "===";
    private const string Spacer = "  ";
    private const string XmlHeader = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + NewLine;
    private const string HelpResourceFolderName = "JetBrains.dotCover.ConsoleRunner.Resources.Help.";


    public HelpResource(string resourceName)
    {
      string text = GetStringFromHelpResource(resourceName);
      // The split yields at most three sections, and any later separators stay inside the third.
      // For "Short\r\n===\r\nFull\r\n===\r\n<a/>", ShortText is "Short", FullText is "Full\r\n
      // <a/>" with the sample indented by two spaces, and SampleXml is the XML header plus "<a/>".
      string[] sections = text.Split(Separator, 3, StringSplitOptions.None);

      // With no separator, the whole text becomes the full help, and an empty resource gives three
      // empty texts.
      if (sections.Length < 2)
      {
        ShortText = string.Empty;
        FullText = text;
        SampleXml = string.Empty;
        return;
      }
      if (sections.Length == 2)
      {
        ShortText = sections[0].Trim();
        FullText = sections[1];
        SampleXml = string.Empty;
        return;
      }
      ShortText = sections[0].Trim();
      FullText = sections[1] + Spacer + sections[2].Replace(NewLine, NewLine + Spacer);
      SampleXml = XmlHeader + sections[2];
    }

    [NotNull]
    private static string GetStringFromHelpResource(string resourceName)
    {
      // The name is prefixed with the help folder of the manifest resources.
      resourceName = HelpResourceFolderName + resourceName;
      Assembly assembly = typeof(HelpResource).Assembly;

      try
      {
        using (Stream stream = assembly.GetManifestResourceStream(resourceName))
        {
          if (stream == null)
          {
            Logger.LogError("Failed to obtain resource {0}", resourceName);
            return string.Empty;
          }
          using (var reader = new StreamReader(stream))
          {
            return reader.ReadToEnd();
          }
        }
      }
      catch (Exception e)
      {
        Logger.LogException(e);
        return string.Empty;
      }
    }
  }
}
