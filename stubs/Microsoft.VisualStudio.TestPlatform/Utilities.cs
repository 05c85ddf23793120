// Stand-in for vstest's Microsoft.TestPlatform.Utilities.dll and Microsoft.VisualStudio.TestPlatform.Common.dll,
// which no NuGet package serves for net48: the run-settings helpers the console runner calls.
using System;
using System.Xml;

namespace Microsoft.VisualStudio.TestPlatform.Utilities
{
  public static class ClientUtilities
  {
    /// <summary>Makes the relative paths in the run settings absolute, based on the settings file's folder.</summary>
    public static void FixRelativePathsInRunSettings(XmlDocument xmlDocument, string path)
    {
      throw new NotImplementedException();
    }
  }

  public class InferRunSettingsHelper
  {
    /// <summary>True when the run settings turn on legacy MSTest TestSettings.</summary>
    public static bool IsTestSettingsEnabled(string runsettingsXml)
    {
      throw new NotImplementedException();
    }
  }
}

namespace Microsoft.VisualStudio.TestPlatform.Common.Utilities
{
  public static class FakesUtilities
  {
    /// <summary>Returns the run settings with the Microsoft Fakes data collector settings for the sources added.</summary>
    public static string GenerateFakesSettingsForRunConfiguration(string[] sources, string runSettingsXml)
    {
      throw new NotImplementedException();
    }
  }
}
