/*
 * Argument processor for the cover-dotnet command. It appends the platform's dotnet file name to
 * each folder that DotNetCoreRuntimesDetector reports, keeps the first file that exists, and
 * passes that path to the base class with the Startup working-directory default.
 */
using System.Linq;
using JetBrains.Application.platforms;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal class DotNetStandaloneArgumentProcessor : StandaloneArgumentProcessorBase
  {
    private const string DotNetNotFoundMessage =
      "Unable to find the 'dotnet' executable location. Specify the path explicitly using 'dotCover cover --TargetExecutable=\"<path_to_dotnet_executable>\"'";

    /// <summary>
    /// Gives "dotnet.exe" on Windows and "dotnet" elsewhere, the same values
    /// KnownTargetExecutableNames.Dotnet uses.
    /// </summary>
    private static readonly string ourDotNetExecutableName =
      PlatformUtil.IsRunningUnderWindows ? "dotnet.exe" : "dotnet";

    public DotNetStandaloneArgumentProcessor(
      CommandExecutionContext context,
      IParametersBag bag,
      FileSystemPath tempDir,
      bool collectPerTest)
      : base(
        context,
        bag,
        GetPathToDotNet(context.MessageWriter),
        DefaultTargetWorkingDirectory.Startup,
        tempDir,
        collectPerTest)
    {
    }

    /// <summary>
    /// Folders are probed in the detector's order and the first existing file wins. With two
    /// installs found, both are written as an internal message and the first is still used. With
    /// none, CommandExecutionException carries the hint to pass --TargetExecutable.
    /// </summary>
    private static FileSystemPath GetPathToDotNet(IMessageWriter messageWriter)
    {
      var dotnetFiles = DotNetCoreRuntimesDetector.GetPossibleInstallationFolders()
        .Select(f => f / ourDotNetExecutableName)
        .Where(f => f.ExistsFile)
        .ToList();
      if (dotnetFiles.Count == 0)
        throw new CommandExecutionException(DotNetNotFoundMessage);

      if (dotnetFiles.Count > 1)
      {
        messageWriter.WriteInternalMessage(
          "Multiple dotnet runtimes found:\n{0}", string.Join("\n", dotnetFiles));
      }
      return dotnetFiles[0];
    }
  }
}
