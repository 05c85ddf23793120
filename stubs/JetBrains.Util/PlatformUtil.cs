// Stand-in for the vendor's platform detection.
using System;
using System.IO;

namespace JetBrains.Util
{
  public static class PlatformUtil
  {
    public enum Platform
    {
      Windows,
      Linux,
      MacOsX
    }

    public static bool IsRunningUnderWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

    public static bool IsRunningOnMono => Type.GetType("Mono.Runtime") != null;

    public static Platform RuntimePlatform =>
      IsRunningUnderWindows ? Platform.Windows
      : File.Exists("/System/Library/CoreServices/SystemVersion.plist") ? Platform.MacOsX
      : Platform.Linux;
  }
}
