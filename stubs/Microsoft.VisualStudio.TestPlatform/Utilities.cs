// Stand-in for vstest's Microsoft.TestPlatform.Utilities.dll and Microsoft.VisualStudio.TestPlatform.Common.dll,
// which no NuGet package serves for net48: the run-settings helpers the console runner calls.
using System;
using System.IO;
using System.Xml;

namespace Microsoft.VisualStudio.TestPlatform.Utilities
{
  public static class ClientUtilities
  {
    /// <summary>
    /// Makes the relative paths in the run settings absolute, based on the settings file's folder:
    /// adds RunSettings/RunSettingsDirectory, and roots MSTest/SettingsFile and
    /// RunConfiguration/ResultsDirectory (environment variables expanded), as vstest does.
    /// </summary>
    public static void FixRelativePathsInRunSettings(XmlDocument xmlDocument, string path)
    {
      var root = Path.GetDirectoryName(path);
      var runSettings = xmlDocument.SelectSingleNode("RunSettings");
      if (runSettings == null)
        return;
      runSettings.AppendChild(xmlDocument.CreateElement("RunSettingsDirectory")).InnerText = root;
      foreach (XmlNode node in xmlDocument.SelectNodes("RunSettings/MSTest/SettingsFile|RunSettings/RunConfiguration/ResultsDirectory"))
      {
        var file = Environment.ExpandEnvironmentVariables(node.InnerText);
        if (file.Length > 0 && !Path.IsPathRooted(file))
          node.InnerText = Path.GetFullPath(Path.Combine(root, file));
      }
    }
  }

  public class InferRunSettingsHelper
  {
    /// <summary>True when the run settings turn on legacy MSTest TestSettings (a non-empty RunSettings/MSTest/SettingsFile).</summary>
    public static bool IsTestSettingsEnabled(string runsettingsXml)
    {
      if (string.IsNullOrWhiteSpace(runsettingsXml))
        return false;
      var document = new XmlDocument { XmlResolver = null };
      document.LoadXml(runsettingsXml);
      return !string.IsNullOrEmpty(document.SelectSingleNode("RunSettings/MSTest/SettingsFile")?.InnerText);
    }
  }
}

namespace Microsoft.VisualStudio.TestPlatform.Common.Utilities
{
  public static class FakesUtilities
  {
    /// <summary>
    /// Returns the run settings with the Microsoft Fakes data collector settings for the sources
    /// added. Fakes (Visual Studio Enterprise, Windows) does not exist here, so no source needs it
    /// and the settings come back unchanged.
    /// </summary>
    public static string GenerateFakesSettingsForRunConfiguration(string[] sources, string runSettingsXml) => runSettingsXml;
  }
}
