// Stand-in for the vendor's runtime detection: where a .NET (Core) installation may live.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Util;

namespace JetBrains.Application.platforms
{
  public static class DotNetCoreRuntimesDetector
  {
    /// <summary>DOTNET_ROOT, the folders on PATH, then the usual install folders; each once, in that order.</summary>
    public static IEnumerable<FileSystemPath> GetPossibleInstallationFolders()
    {
      var candidates = new List<string> { System.Environment.GetEnvironmentVariable("DOTNET_ROOT") };
      candidates.AddRange((System.Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator));
      candidates.AddRange(PlatformUtil.IsRunningUnderWindows
        ? new[] { Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), "dotnet") }
        : new[] { "/usr/share/dotnet", "/usr/lib/dotnet", "/usr/local/share/dotnet",
                  Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".dotnet") });
      return candidates
        .Where(c => !string.IsNullOrEmpty(c) && Path.IsPathRooted(c))
        .Select(FileSystemPath.Parse)
        .Distinct()
        .ToList();
    }
  }
}
