/*
 * Prepares a VSTest run for coverage. It starts the TCP in-process collector service and rewrites
 * the target's run settings so the test platform loads that collector, plus any changes from extra
 * patchers. It keeps the patched command line. The coverage configuration is then set to
 * in-process control through the service's remote API endpoint, without starting profiling at
 * launch, so profiling follows collector commands. Native-image support is decided only by the
 * patchers that were actually applied.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.ConsoleRunner.CommandLineParser;
using JetBrains.dotCover.ConsoleRunner.VsTestDataCollectors;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Configuration.Options;
using JetBrains.Profiler.Util.IO;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal class VsTestCoverageController : ITargetExecutableSpecificCoverageController, ICoverageConfigurationParametersProcessor
  {
    /// <summary>
    /// Static and shared by all instances; it is used only in the constructor.
    /// </summary>
    private static readonly RunSettingsArgumentPatcher ourRunSettingsArgumentPatcher = new RunSettingsArgumentPatcher();

    private readonly TcpInProcDataCollectorService myTcpInProcDataCollectorService;
    private readonly IEnumerable<IRunSettingsXmlPatcher> myAppliedRunSettingsXmlPatchers;

    public VsTestCoverageController(Lifetime lifetime, FileSystemPath targetExecutable, IParsedCommandLine parsedTargetArguments,
      Pair<string, string>[] runSettingsPrefixesAndKeys, int defaultRunSettingsPrefixAndKeyIndex,
      IEnumerable<IRunSettingsXmlPatcher> additionalRunSettingsXmlPatchers, FileSystemPath targetWorkingDir,
      FileSystemPath tempDir, bool collectPerTestInfo, IMessageWriter messageWriter)
    {
      myTcpInProcDataCollectorService = new TcpInProcDataCollectorService(lifetime, collectPerTestInfo, messageWriter);

      var runSettingsXmlPatchers =
        new List<IRunSettingsXmlPatcher> {new TcpInProcDataCollectorSettingsPatcher(myTcpInProcDataCollectorService.DataCollectorParameters, collectPerTestInfo)};

      runSettingsXmlPatchers.AddRange(additionalRunSettingsXmlPatchers);

      // Dump modified runsettings to temp dir, because values of Code Coverage properties could be unquoted
      // and change semantic of the runsettings content.
      var tempRunSettingsDir = TempUtil.CreateSpecificTempDirectory(tempDir, string.Empty);
      // The patched run settings go into this directory, which is deleted when the lifetime ends.
      lifetime.OnTermination(() => tempRunSettingsDir.DeleteDirectory());

      // Patch also reports through its out parameter which patchers were applied; only those
      // patchers are consulted by SupportsNativeImages.
      PatchedTargetArguments = ourRunSettingsArgumentPatcher.Patch(
          targetExecutable, parsedTargetArguments,
          runSettingsPrefixesAndKeys, defaultRunSettingsPrefixAndKeyIndex, runSettingsXmlPatchers,
          targetWorkingDir, tempRunSettingsDir,
          messageWriter, out myAppliedRunSettingsXmlPatchers)
        .GetCommandLineString();

      messageWriter.WriteInternalMessage("Patched target arguments: {0}", PatchedTargetArguments);
    }

    public void ApplyParameters(ICoverageConfiguration configuration)
    {
      // Gives RemoteProfileController in the service the remote API endpoint that cores report to,
      // and leaves starting to collector commands instead of process launch.
      configuration.SetControlKindSettings(ControlKind.InProc, myTcpInProcDataCollectorService.RemoteApiEndpoint);
      configuration.SetStartImmediately(false);
    }

    public string PatchedTargetArguments { get; }

    public bool SupportsNativeImages(out string explanationText)
    {
      // The first applied patcher that refuses native images decides both the answer and the
      // explanation; for example, an applied Fakes patcher yields false.
      foreach (var runSettingsXmlPatcher in myAppliedRunSettingsXmlPatchers)
        if (!runSettingsXmlPatcher.IsCompatibleWithNativeImages(out explanationText))
          return false;

      explanationText = null;
      return true;
    }

    public bool SupportsCustomControlKinds() => false;

    /// <summary>
    /// Adds the TCP in-process collector to the run settings, with the loopback host, port and
    /// per-test flag taken from the service.
    /// </summary>
    private class TcpInProcDataCollectorSettingsPatcher : IRunSettingsXmlPatcher
    {
      private readonly IReadOnlyDictionary<string, string> myDataCollectorParameters;
      private readonly bool myCollectPerTest;

      public TcpInProcDataCollectorSettingsPatcher(IReadOnlyDictionary<string, string> dataCollectorParameters, bool collectPerTest)
      {
        myDataCollectorParameters = dataCollectorParameters;
        myCollectPerTest = collectPerTest;
      }

      public bool TryPatch(FileSystemPath targetExecutable, IParsedCommandLine parsedTargetArguments,
        FileSystemPath tempDir, XmlDocument runSettingsXml)
      {
        var tcpInProcDataCollectorWrapperType = typeof(TcpInProcDataCollector);

        var tcpInProcDataCollectorWrapperAssemblyPath =
          FileSystemPath.TryParse(tcpInProcDataCollectorWrapperType.Assembly.Location,
            FileSystemPathInternStrategy.DoNotIntern);
        // Without an assembly location the collector cannot be referenced, so the patcher reports
        // that it did not apply.
        if (tcpInProcDataCollectorWrapperAssemblyPath.IsNullOrEmpty())
          return false;

        var temporaryTcpInProcDataCollectorWrapperAssemblyPath =
          tempDir / tcpInProcDataCollectorWrapperAssemblyPath.Name;
        // Copy TCP-InProc data collector assembly to temp directory to prevent problems with NTFS alternate data streams after files were downloaded from the Internet.
        FileAlternateDataStreamsHelper.CopyFileWithoutAlternateDataStreams(tcpInProcDataCollectorWrapperAssemblyPath,
          temporaryTcpInProcDataCollectorWrapperAssemblyPath);

        RunSettingsXmlPatcher.AddInProcDataCollector(
          runSettingsXml,
          tcpInProcDataCollectorWrapperType.AssemblyQualifiedName,
          temporaryTcpInProcDataCollectorWrapperAssemblyPath,
          !myCollectPerTest,
          myDataCollectorParameters);

        // Counts as applied once the copy and the XML change succeed.
        return true;
      }

      /// <summary>
      /// This collector places no limit on native images.
      /// </summary>
      public bool IsCompatibleWithNativeImages(out string explanationText)
      {
        explanationText = null;
        return true;
      }
    }
  }
}
