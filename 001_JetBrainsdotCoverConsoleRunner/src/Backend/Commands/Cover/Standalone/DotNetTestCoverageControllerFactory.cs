/*
 * Adapts the shared vstest-style controller base to the dotnet test target. It applies only when
 * the known target is DotNetTest, adds no extra run settings patchers, and describes how a
 * settings argument may be spelled on the command line.
 */
using JetBrains.Util;

#nullable enable

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  /// <summary>
  /// Provides access to controllers for dotnet test and dotnet vstest.
  /// </summary>
  internal class DotNetTestCoverageControllerFactory : VsTestCoverageControllerFactoryBase

  {
    /// <summary>
    /// Index 0 selects ("-", "s") in RunSettingsPrefixesAndKeys, so an injected settings argument
    /// defaults to -s.
    /// </summary>
    protected override int DefaultRunSettingsPrefixAndKeyIndex => 0;

    public override bool IsApplicable(FileSystemPath targetExecutable, KnownTargetExecutable knownTargetExecutable, IMessageWriter messageWriter)
    {
      return knownTargetExecutable == KnownTargetExecutable.DotNetTest;
    }

    protected override IRunSettingsXmlPatcher[] GetAdditionalRunSettingsXmlPatchers(KnownTargetExecutable knownTargetExecutable)
    {
      return EmptyArray<IRunSettingsXmlPatcher>.Instance;
    }

    protected override string[] CommandLineKeyPrefixes { get; } = {
      "--", // --settings
      "-" // -s
    };

    /// <summary>
    /// The value may follow the key after ':', '=' or a space, as in --settings:file, -s=file or -s
    /// file.
    /// </summary>
    protected override char[] CommandLineKeyValueSeparators { get; } = {':', '=', ' '};

    protected override Pair<string, string>[] RunSettingsPrefixesAndKeys { get; } =
    {
      Pair.Of("-", "s"), Pair.Of("--", "settings")
    };
  }
}
