/*
 * Base for factories that wrap VSTest-style targets in a VsTestCoverageController. Subclasses
 * supply the command-line key syntax, where run settings are given and any extra run-settings
 * patchers. TryCreate parses the target arguments with that syntax and builds the controller.
 * Whether a factory fits a given target is left to IsApplicable.
 */
using System;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.ConsoleRunner.CommandLineParser;
using JetBrains.dotCover.ConsoleRunner.VsTestDataCollectors;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal abstract class VsTestCoverageControllerFactoryBase : ITargetExecutableSpecificCoverageControllerFactory
  {
    public ITargetExecutableSpecificCoverageController TryCreate(Lifetime lifetime, IParametersBag bag,
      FileSystemPath targetExecutable,
      KnownTargetExecutable knownTargetExecutable,
      string targetArguments, FileSystemPath targetWorkingDir, FileSystemPath tempDir, IMessageWriter messageWriter,
      bool collectPerTest)
    {
      try
      {
        // A true DisableVsTestSettingsPatching parameter skips patching completely and returns
        // null.
        if ((new BoolParameter(bag, "DisableVsTestSettingsPatching")
            .GetValueSafe(false)))
        {
          messageWriter.WriteInternalMessage("VsTest settings patching is disabled");
          return null;
        }

        // The "--" constant is passed to the parser as its separator for additional arguments.
        var parser = new UniversalCommandLineParser(CommandLineKeyPrefixes,
          CommandLineKeyValueSeparators,
          CommandLineAdditionalArgsSeparator);

        var parsedCommandLine = parser.ParseCommandLine(targetArguments);

        return new VsTestCoverageController(lifetime, targetExecutable, parsedCommandLine, RunSettingsPrefixesAndKeys,
          DefaultRunSettingsPrefixAndKeyIndex, GetAdditionalRunSettingsXmlPatchers(knownTargetExecutable),
          targetWorkingDir, tempDir, collectPerTest, messageWriter);
      }
      catch (Exception exception)
      {
        // Any failure, including one from the controller constructor, is reported and null is
        // returned instead of rethrowing. Example: "Port in use" becomes "Port in use. Coverage
        // results may be inconsistent."
        var exceptionMessage = exception.Message;
        if (!exceptionMessage.EndsWith("."))
          exceptionMessage += ".";

        messageWriter.WriteStatusMessage(Status.Error,
          exceptionMessage + " Coverage results may be inconsistent.");

        messageWriter.WriteInternalException(exception);
        return null;
      }
    }

    [NotNull] protected abstract string[] CommandLineKeyPrefixes { get; }

    [NotNull] protected abstract char[] CommandLineKeyValueSeparators { get; }

    [NotNull] protected abstract Pair<string, string>[] RunSettingsPrefixesAndKeys { get; }

    protected abstract int DefaultRunSettingsPrefixAndKeyIndex { get; }

    protected abstract IRunSettingsXmlPatcher[] GetAdditionalRunSettingsXmlPatchers(KnownTargetExecutable knownTargetExecutable);

    public abstract bool IsApplicable(FileSystemPath targetExecutable, KnownTargetExecutable knownTargetExecutable, IMessageWriter messageWriter);

    private const string CommandLineAdditionalArgsSeparator = @"--";
  }
}
