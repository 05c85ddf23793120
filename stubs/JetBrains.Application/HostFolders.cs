// Stand-in for the vendor's host folders: where a product keeps its per-user data, by host name
// and platform wave.
using System;
using System.IO;
using JetBrains.Util;

namespace JetBrains.Application.BuildScript.Application
{
  public sealed class WaveInfo
  {
    private WaveInfo(int number) { Number = number; }

    public int Number { get; }

    /// <summary>The platform wave the stand-in belongs to.</summary>
    public static WaveInfo Current { get; } = new WaveInfo(1);
  }
}

namespace JetBrains.Application
{
  public sealed class HostInfo
  {
    public HostInfo(string hostName, string hostSuffix, int waveNumber, bool isPerWave)
    {
      HostName = hostName;
      HostSuffix = hostSuffix;
      WaveNumber = waveNumber;
      IsPerWave = isPerWave;
    }

    public string HostName { get; }
    public string HostSuffix { get; }
    public int WaveNumber { get; }
    public bool IsPerWave { get; }
  }

  public static class HostFolderLocations
  {
    /// <summary>The local application data folder's JetBrains/&lt;host&gt;&lt;suffix&gt;, and in it v&lt;wave&gt; for a per-wave host.</summary>
    public static FileSystemPath GetHostFolder(HostInfo hostInfo)
    {
      var folder = FileSystemPath.Parse(Path.Combine(
        System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "JetBrains",
        hostInfo.HostName + hostInfo.HostSuffix));
      return hostInfo.IsPerWave ? folder / ("v" + hostInfo.WaveNumber) : folder;
    }
  }
}
