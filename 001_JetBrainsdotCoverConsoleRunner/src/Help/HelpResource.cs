/*
 * Loads an embedded help text and splits it into a short summary, the full help shown on the
 * console, and an optional sample XML configuration. Sections are separated by '===' lines ending
 * in CRLF. The constructor reads the resource once and fills the three properties, which do not
 * change afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using JetBrains.Annotations;

namespace JetBrains.dotCover.ConsoleRunner.Help
{
  public class HelpResource
  {
    private static readonly string[] Separator = new[] { "===\r\n" };
    private const string NewLine = "\r\n";
    private const string Spacer = "  ";
    private const string XmlHeader = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n";

    public string ShortText { get; private set; }
    public string FullText { get; private set; }
    public string SampleXml { get; private set; }

    public HelpResource(string resourceName)
    {
      var text = GetStringFromHelpResource(resourceName);
      // A count of 3 keeps any later separators inside the third part. A missing resource gives an
      // empty string, which splits into one part and so yields an empty summary and no sample.
      var parts = text.Split(Separator, 3, StringSplitOptions.None);
      if (parts.Length < 2)
      {
        ShortText = string.Empty;
        FullText = text;
        SampleXml = string.Empty;
      }
      else if (parts.Length == 2)
      {
        ShortText = parts[0].Trim();
        FullText = parts[1];
        SampleXml = string.Empty;
      }
      else
      {
        ShortText = parts[0].Trim();
        // For example, parts 'Sum\r\n', 'Use it.\r\n' and '<a/>\r\n<b/>' give FullText 'Use
        // it.\r\n  <a/>\r\n  <b/>', indenting each sample line by two spaces. SampleXml keeps the
        // sample unindented after the XML declaration.
        FullText = parts[1] + Spacer + parts[2].Replace(NewLine, "\r\n" + Spacer);
        SampleXml = XmlHeader + parts[2];
      }
    }

    [NotNull]
    private static string GetStringFromHelpResource(string resourceName)
    {
      // Callers pass only the file name, which is resolved under this fixed namespace prefix.
      // Failures are logged and return an empty string instead of throwing.
      resourceName = "JetBrains.dotCover.ConsoleRunner.Resources.Help." + resourceName;
      var assembly = typeof(HelpResource).Assembly;
      try
      {
        using (var stream = assembly.GetManifestResourceStream(resourceName))
        {
          if (stream == null)
          {
            Util.Logger.LogError("Failed to obtain resource {0}", resourceName);
            return string.Empty;
          }
          using (var streamReader = new StreamReader(stream))
          {
            return streamReader.ReadToEnd();
          }
        }
      }
      catch (Exception e)
      {
        Util.Logger.LogException(e);
        return string.Empty;
      }
    }
  }
}
