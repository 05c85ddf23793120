/*
 * Rewrites a test runner's parsed command line so that it points at a patched copy of its run
 * settings. Patch rejects legacy MSTest settings and pulls out the first argument whose prefix
 * plus key matches a known settings spelling. It loads that file, or starts from an empty document
 * if there is none, and rebases relative paths. It then runs each supplied XML patcher, saves the
 * result to a new temp file and appends a settings argument naming that file. All other arguments
 * keep their order, and the out parameter lists the patchers that reported a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JetBrains.dotCover.ConsoleRunner.CommandLineParser;
using JetBrains.dotCover.Shared.Utils;
using JetBrains.Profiler.Util.IO;
using JetBrains.Util;
using JetBrains.Util.Extension;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal class RunSettingsArgumentPatcher
  {
    public IParsedCommandLine Patch(
      FileSystemPath targetExecutable,
      IParsedCommandLine parsedTargetArguments,
      Pair<string, string>[] runSettingsPrefixesAndKeys,
      int defaultRunSettingsPrefixAndKeyIndex,
      IEnumerable<IRunSettingsXmlPatcher> runSettingsXmlPatchers,
      FileSystemPath targetWorkingDir,
      FileSystemPath tempDir,
      IMessageWriter messageWriter,
      out IEnumerable<IRunSettingsXmlPatcher> appliedRunSettingsXmlPatchers)
    {
      // An additional argument such as "MSTest.SettingsFile=x.testsettings" fails the whole call
      // before any argument is examined.
      if (IsLegacyTestSettingsArgumentSpecified(parsedTargetArguments.AdditionalArguments))
      {
        throw new ApplicationException(RunSettingsXmlPatcher.MsTestSettingsError);
      }

      // Prefix and name are joined, so ("--", "settings") becomes "--settings". The match ignores
      // case, so "--Settings" also counts.
      var settingsKeys = new JetHashSet<string>(StringComparer.InvariantCultureIgnoreCase)
        .AddRangeFluent(runSettingsPrefixesAndKeys.Select(pair => pair.First + pair.Second));
      var transformedParsedArguments = new List<ParsedArgument>();
      ParsedArgument parsedSettingsArgument = null;
      foreach (var argument in parsedTargetArguments.Arguments)
      {
        // dotnet test / vstest argument parsers take the first settings argument they encounter
        if (parsedSettingsArgument == null &&
            argument.Key != null &&
            argument.Prefix != null &&
            settingsKeys.Contains(argument.Prefix + argument.Key))
        {
          // Any later settings argument takes the else branch and is kept unchanged alongside the
          // appended one.
          parsedSettingsArgument = argument;
        }
        else
        {
          transformedParsedArguments.Add(argument);
        }
      }

      // With a null XmlResolver, external resources referenced by the loaded file are not
      // resolved.
      var runSettingsXml = new XmlDocument { XmlResolver = null };
      FileSystemPath settingsFile = null;
      if (parsedSettingsArgument != null)
      {
        // Specify settings file - let's alter it
        settingsFile = FileSystemPath.TryParse(parsedSettingsArgument.Value);
        // TryParse yields an empty path for an unparsable value, and that value is reported with
        // the key as written.
        if (settingsFile.IsEmpty)
        {
          throw new ApplicationException("The '" + parsedSettingsArgument.Key + "' parameter has an incorrect value: " + parsedSettingsArgument.Value);
        }

        if (IsLegacyTestSettingsFile(settingsFile))
        {
          throw new ApplicationException(
            "dotCover does not support legacy TestSettings. You should use RunSettings instead. To learn more, see http://aka.ms/runsettings");
        }

        // A relative value such as "my.runsettings" is resolved against the target's working
        // directory, not this process's.
        if (!settingsFile.IsAbsolute)
        {
          settingsFile = settingsFile.MakeAbsoluteBasedOn(targetWorkingDir);
        }

        if (!settingsFile.ExistsFile)
        {
          throw new ApplicationException($"Settings file '{settingsFile}' does not exist");
        }

        runSettingsXml.Load(settingsFile.FullPath);
      }

      // With no settings argument the document is still empty at this point, so patchers build
      // their nodes from scratch.
      messageWriter.WriteInternalMessage("Original RunSettings:\n{0}", runSettingsXml.ToFormattedString());

      if (settingsFile != null)
      {
        FixRelativePathsInRunSettings(runSettingsXml, settingsFile);
      }

      // ToList runs each patcher's TryPatch exactly once, in order, before the document is saved;
      // only patchers that return true are kept.
      appliedRunSettingsXmlPatchers = runSettingsXmlPatchers
        .Where(patcher => patcher.TryPatch(targetExecutable, parsedTargetArguments, tempDir, runSettingsXml))
        .ToList();

      messageWriter.WriteInternalMessage("Applied RunSettings patchers: {0}", StringUtil.Join(appliedRunSettingsXmlPatchers.Select(p => p.GetType().Name), ", "));
      messageWriter.WriteInternalMessage("Patched RunSettings:\n{0}", runSettingsXml.ToFormattedString());

      // Save to new file
      var patchedSettingsFile = TempUtil.CreateSpecificTempFile(tempDir, String.Empty);
      runSettingsXml.Save(patchedSettingsFile.FullPath);

      // In any case we should specify our file explicitly and use proper prefix & key pair
      var prefix = parsedSettingsArgument?.Prefix ?? runSettingsPrefixesAndKeys[defaultRunSettingsPrefixAndKeyIndex].First;
      var key = parsedSettingsArgument?.Key ?? runSettingsPrefixesAndKeys[defaultRunSettingsPrefixAndKeyIndex].Second;
      char keyValueSeparator = parsedSettingsArgument?.KeyValueSeparator ?? ':';
      transformedParsedArguments.Add(new ParsedArgument(prefix, key, patchedSettingsFile.FullPath, keyValueSeparator));

      // The additional arguments and their separator pass through untouched.
      return new ParsedCommandLine(transformedParsedArguments, parsedTargetArguments.AdditionalArguments, parsedTargetArguments.AdditionalArgsSeparator);
    }

    private static bool IsLegacyTestSettingsArgumentSpecified(IEnumerable<string> additionalArguments)
    {
      if (additionalArguments == null)
      {
        return false;
      }

      var result = false;
      foreach (var argument in additionalArguments)
      {
        if (argument.StartsWith("MSTest.SettingsFile=", StringComparison.Ordinal))
        {
          // "MSTest.SettingsFile=" with nothing after it counts as not specified, and only the
          // first argument with that prefix is checked.
          result = !string.IsNullOrEmpty(argument.Substring("MSTest.SettingsFile=".Length));
          break;
        }
      }
      return result;
    }

    private static bool IsLegacyTestSettingsFile(IPath settingsFile)
    {
      var ext = settingsFile.ExtensionNoDot;
      // The extension comparison ignores case, so "a.TESTSETTINGS" also matches.
      return ext.Equals("testSettings", StringComparison.OrdinalIgnoreCase) ||
              ext.Equals("testrunConfig", StringComparison.OrdinalIgnoreCase) ||
              ext.Equals("vsmdi", StringComparison.OrdinalIgnoreCase);
    }

    private static void FixRelativePathsInRunSettings(XmlDocument runSettingsXml, FileSystemPath settingsFile)
    {
      // The test platform utility rewrites relative paths inside the document against the settings
      // file's full path.
      Microsoft.VisualStudio.TestPlatform.Utilities.ClientUtilities.FixRelativePathsInRunSettings(runSettingsXml, settingsFile.FullPath);

      // Rebase of settings file location will cause wrong RunSettingsDirectory value
      var wrongRunSettingsDirectory = runSettingsXml
        .SelectElements("RunSettings/RunSettingsDirectory")
        .FirstOrDefault(e => FileSystemPath.TryParse(e.InnerText).Equals(settingsFile.Directory));

      // Only the first RunSettingsDirectory whose text equals the settings file's directory is
      // removed; an entry pointing elsewhere is kept.
      if (wrongRunSettingsDirectory != null)
      {
        wrongRunSettingsDirectory.ParentNode?.RemoveChild(wrongRunSettingsDirectory);
      }
    }
  }
}
