/*
 * Sets up vstest.console and dotnet vstest targets for coverage. It gives the base factory their
 * command-line syntax and, for vstest.console only, adds a run-settings patcher for Microsoft
 * Fakes. That patcher has the test platform's Fakes utilities rewrite the run settings for the
 * given test sources and reloads the result into the document. It then copies the Fakes
 * data-collector wrapper assembly to the temp directory and points the settings at that copy. An
 * assembly-resolve hook stays active only during that work, so test-platform libraries can be
 * found near the target executable.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using JetBrains.dotCover.ConsoleRunner.CommandLineParser;
using JetBrains.dotCover.ConsoleRunner.VsTestDataCollectors;
using JetBrains.Metadata.Utils;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal class VsTestConsoleCoverageControllerFactory : VsTestCoverageControllerFactoryBase
  {
    /// <summary>
    /// Target arguments take the form --key or /key with ':' between key and value, e.g.
    /// /Settings:my.runsettings.
    /// </summary>
    protected override string[] CommandLineKeyPrefixes { get; } = {"--", "/"};
    protected override char[] CommandLineKeyValueSeparators { get; } = {':'};

    protected override Pair<string, string>[] RunSettingsPrefixesAndKeys { get; } =
    {
      Pair.Of("--", "Settings"),
      Pair.Of("/", "Settings")
    };

    /// <summary>
    /// Index 1 picks the ("/", "Settings") pair above.
    /// </summary>
    protected override int DefaultRunSettingsPrefixAndKeyIndex { get; } = 1;

    /// <summary>
    /// dotnet vstest is always accepted. vstest.console is accepted only when its assembly's major
    /// version exceeds 14, so 15.9 passes and 14.0 fails. A version that cannot be read also
    /// rejects it.
    /// </summary>
    public override bool IsApplicable(FileSystemPath targetExecutable, KnownTargetExecutable knownTargetExecutable,
      IMessageWriter messageWriter)
    {
      if (knownTargetExecutable == KnownTargetExecutable.DotNetVsTest)
        return true;

      if (knownTargetExecutable != KnownTargetExecutable.VsTestConsole)
        return false;

      // Detect VsTestConsole version.
      var version = AssemblyNameReader.GetAssemblyNameRaw(targetExecutable)?.Version;
      if (version == null)
      {
        messageWriter.WriteInternalMessage("Failed to detect {0} version", knownTargetExecutable);
        return false;
      }

      messageWriter.WriteInternalMessage("{0} version: {1}", knownTargetExecutable, version);
      return version.Major > 14;
    }

    /// <summary>
    /// Only vstest.console gets the Fakes patcher; every other target gets no extra patchers.
    /// </summary>
    protected override IRunSettingsXmlPatcher[] GetAdditionalRunSettingsXmlPatchers(KnownTargetExecutable knownTargetExecutable)
    {
      return knownTargetExecutable != KnownTargetExecutable.VsTestConsole
        ? EmptyArray<IRunSettingsXmlPatcher>.Instance
        : new IRunSettingsXmlPatcher[] {new MsFakesDataCollectorSettingsPatcher()};
    }

    private class MsFakesDataCollectorSettingsPatcher : IRunSettingsXmlPatcher
    {
      public bool TryPatch(FileSystemPath targetExecutable, IParsedCommandLine parsedTargetArguments,
        FileSystemPath tempDir, XmlDocument runSettingsXml)
      {
        // Arguments without a key prefix are the test sources handed to the Fakes utilities; with
        // none there is nothing to patch.
        var args = parsedTargetArguments.Arguments.Where(a => a.Prefix == null).Select(a => a.Value)
          .SelectNotNull()
          .ToArray();
        if (args.Length == 0)
          return false;

        // Note that vstest.console.exe requires Microsoft.VisualStudio.TestPlatform.Common assembly, because it uses new FileHelper().Exists(...) call.
        ResolveEventHandler assemblyResolveHandler = (sender, eventArgs) =>
        {
          // Looks for the requested assembly by simple name plus .dll, first in the target's own
          // directory.
          var shortName = new AssemblyName(eventArgs.Name).Name + ".dll";

          var localFileCandidate = targetExecutable.Directory / shortName;
          if (localFileCandidate.ExistsFile)
            return Assembly.LoadFrom(localFileCandidate.FullPath);

          // Next tries Extensions/TestPlatform three levels up, but only when that folder also
          // holds a file named like the target executable; otherwise it returns null.
          var extensionDirCandidate = FileSystemPath.Parse(
            Path.Combine(targetExecutable.Directory.FullPath, "../../../Extensions/TestPlatform"),
            FileSystemPathInternStrategy.DoNotIntern);

          if (!(extensionDirCandidate / targetExecutable.Name).ExistsFile)
            return null;

          var extensionFileCandidate = extensionDirCandidate / shortName;
          return extensionFileCandidate.ExistsFile ? Assembly.LoadFrom(extensionFileCandidate.FullPath) : null;
        };

        // Removed in finally, so the handler affects only this call.
        AppDomain.CurrentDomain.AssemblyResolve += assemblyResolveHandler;
        try
        {
          var settingsBefore = runSettingsXml.OuterXml;
          var settingsAfter =
            Microsoft.VisualStudio.TestPlatform.Common.Utilities.FakesUtilities.GenerateFakesSettingsForRunConfiguration(
              args, runSettingsXml.OuterXml);

          // Identical text means the Fakes utilities added nothing, so the document is left as it
          // was and the patcher counts as not applied.
          if (string.Equals(settingsBefore, settingsAfter))
            return false;

          // Loading replaces the document's content in place, so the caller's XmlDocument carries
          // the rewritten settings.
          using (var reader = XmlReader.Create(new StringReader(settingsAfter),
            new XmlReaderSettings {CloseInput = true}))
            runSettingsXml.Load(reader);

          // Copy MS-Fakes data collector assembly to temp directory to prevent problems with NTFS alternate data streams after files were downloaded from the Internet.
          var msFakesDataCollectorWrapperType = typeof(MsFakesDataCollectorWrapper);

          var msFakesDataCollectorWrapperAssemblyPath =
            FileSystemPath.TryParse(msFakesDataCollectorWrapperType.Assembly.Location,
              FileSystemPathInternStrategy.DoNotIntern);

          if (msFakesDataCollectorWrapperAssemblyPath.IsNullOrEmpty())
            return false;

          var temporaryMsFakesDataCollectorWrapperAssemblyPath = tempDir / msFakesDataCollectorWrapperAssemblyPath.Name;
          FileAlternateDataStreamsHelper.CopyFileWithoutAlternateDataStreams(
            msFakesDataCollectorWrapperAssemblyPath,
            temporaryMsFakesDataCollectorWrapperAssemblyPath);

          // The result of this call decides whether the patcher counts as applied.
          return RunSettingsXmlPatcher.PatchMsFakesDataCollectorIfNeeded(
            runSettingsXml,
            msFakesDataCollectorWrapperType.AssemblyQualifiedName,
            temporaryMsFakesDataCollectorWrapperAssemblyPath);
        }
        finally
        {
          AppDomain.CurrentDomain.AssemblyResolve -= assemblyResolveHandler;
        }
      }

      /// <summary>
      /// Once this patcher is applied, SupportsNativeImages in VsTestCoverageController returns
      /// false with this explanation.
      /// </summary>
      public bool IsCompatibleWithNativeImages(out string explanationText)
      {
        explanationText = "Your project uses Microsoft Fakes";
        return false;
      }
    }
  }
}
