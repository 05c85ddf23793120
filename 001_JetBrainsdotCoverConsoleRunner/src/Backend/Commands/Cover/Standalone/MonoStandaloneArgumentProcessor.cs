/*
 * Argument processor for cover-mono. It finds the mono executable before the base constructor
 * runs: from the registry on Windows, and from one fixed path per Unix platform. It throws
 * CommandExecutionException when it cannot settle on exactly one file.
 */
using System.Collections.Generic;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Profiler.Util;
using JetBrains.Util;
using static JetBrains.Util.Interop.RegistryEx;
using Microsoft.Win32;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal class MonoStandaloneArgumentProcessor : StandaloneArgumentProcessorBase
  {
    private const string MonoNotFoundMessage =
      "Unable to find the 'mono' executable location. Specify the path explicitly using 'dotCover cover --TargetExecutable=\"<path_to_mono_executable>\"'";
    private const string MultipleMonoFoundMessage =
      "More than one 'mono' installation found. Specify the path to the 'mono' executable explicitly using 'dotCover cover --TargetExecutable=\"<path_to_mono_executable>\"'";

    public MonoStandaloneArgumentProcessor(
      CommandExecutionContext context,
      IParametersBag bag,
      FileSystemPath tempDir,
      bool collectPerTest)
      : base(context, bag, GetPathToMono(), DefaultTargetWorkingDirectory.Startup, tempDir, collectPerTest)
    {
    }

    private static FileSystemPath GetPathToMono()
    {
      if (!PlatformUtil.IsRunningUnderWindows)
        return GetPathToMonoUnix();

      return GetPathToMonoWindows();
    }

    private static FileSystemPath GetPathToMonoWindows()
    {
      var installDirHashSet = new JetHashSet<string>();
      // Both the native and the 32-bit views of HKLM are read, and registry errors are ignored.
      // The set collapses the case where both views report the same SdkInstallRoot, so one install
      // is not counted twice.
      foreach (RegistryHiveAccess hiveAccess in new[] {InSystemNative(Registry.LocalMachine), InWin32(Registry.LocalMachine)})
      {
        var monoInstallPath = hiveAccess.GetStringValue(RootRegistryPaths.Mono, "SdkInstallRoot", OnError.Ignore);
        if (monoInstallPath != null)
          installDirHashSet.Add(monoInstallPath);
      }

      var files = new List<FileSystemPath>();
      foreach (var installDir in installDirHashSet)
      {
        // A recorded root whose bin\mono.exe is missing is dropped without an error.
        var file = FileSystemPath.Parse(installDir) / RelativePath.Parse(@"bin\mono.exe");
        if (file.ExistsFile)
          files.Add(file);
      }

      if (files.Count == 0)
        throw new CommandExecutionException(MonoNotFoundMessage);
      // Unlike the dotnet lookup, which takes the first match, two distinct installs are an error
      // here, and the user must pass --TargetExecutable.
      if (files.Count > 1)
        throw new CommandExecutionException(MultipleMonoFoundMessage);

      return files[0];
    }

    private static FileSystemPath GetPathToMonoUnix()
    {
      // Linux uses /usr/bin/mono; every other non-Windows platform gets the Mono.framework path.
      // PATH is not searched.
      var monoPath = PlatformUtil.RuntimePlatform == PlatformUtil.Platform.Linux
        ? FileSystemPath.Parse("/usr/bin/mono")
        : FileSystemPath.Parse("/Library/Frameworks/Mono.framework/Versions/Current/Commands/mono");

      if (!monoPath.ExistsFile)
        throw new CommandExecutionException(MonoNotFoundMessage);

      return monoPath;
    }
  }
}
