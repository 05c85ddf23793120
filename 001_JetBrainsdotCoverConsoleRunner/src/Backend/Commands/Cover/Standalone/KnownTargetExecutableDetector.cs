/*
 * Maps a target executable path and its argument string to one of the KnownTargetExecutable
 * instances, or to null when the file name is not recognised. Names that differ by platform are
 * checked first, ignoring case. For dotnet, the first argument selects the subcommand. The
 * remaining .exe names are matched by lowering the file name.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal static class KnownTargetExecutableDetector
  {
    [CanBeNull]
    public static KnownTargetExecutable TryGetKnownTargetExecutable(FileSystemPath targetExecutable,
      string targetArguments)
    {
      // Both mono and mono-sgen map to the same Mono instance.
      if (string.Equals(targetExecutable.Name, KnownTargetExecutableNames.Mono, StringComparison.OrdinalIgnoreCase) ||
          string.Equals(targetExecutable.Name, KnownTargetExecutableNames.MonoSGen, StringComparison.OrdinalIgnoreCase))
      {
        return KnownTargetExecutable.Mono;
      }
      if (string.Equals(targetExecutable.Name, KnownTargetExecutableNames.UnityEditor, StringComparison.OrdinalIgnoreCase))
        return KnownTargetExecutable.UnityEditor;

      if (string.Equals(targetExecutable.Name, KnownTargetExecutableNames.Dotnet, StringComparison.OrdinalIgnoreCase))
      {
        // Arguments are trimmed first so leading spaces do not produce an empty command: " test
        // --no-build" gives "test". An empty argument string gives "", which falls to the default
        // case and DotNetUnknown. targetArguments must not be null here, because Trim is called on
        // it.
        var dotNetCommand = TryGetDotNetCommand(targetArguments.Trim());
        if (dotNetCommand == null)
          return KnownTargetExecutable.DotNetUnknown;

        // The command is lowered so that "dotnet Test" also matches the lowercase constant "test".
        switch (dotNetCommand.ToLower())
        {
          case KnownDotNetCommands.Test:
            return KnownTargetExecutable.DotNetTest;
          case KnownDotNetCommands.VsTest:
            return KnownTargetExecutable.DotNetVsTest;
          case KnownDotNetCommands.Build:
            return KnownTargetExecutable.DotNetBuild;
          case KnownDotNetCommands.MsBuild:
            return KnownTargetExecutable.DotNetMsBuild;
          default:
            return KnownTargetExecutable.DotNetUnknown;
        }
      }

      // These names are compile-time constants, as switch labels require, and all of them end in
      // ".exe". An extensionless name such as "nunit3-console" therefore falls through to null.
      switch (targetExecutable.Name.ToLower())
      {
        case KnownTargetExecutableNames.NUnitConsole:
        case KnownTargetExecutableNames.NUnit3Console:
          return KnownTargetExecutable.NUnitConsole;
        case KnownTargetExecutableNames.XUnitConsole:
          return KnownTargetExecutable.XUnitConsole;
        case KnownTargetExecutableNames.TeamCityNUnitRunner:
          return KnownTargetExecutable.TeamCityNUnitRunner;
        case KnownTargetExecutableNames.VsTestConsole:
          return KnownTargetExecutable.VsTestConsole;
        case KnownTargetExecutableNames.MsBuild:
          return KnownTargetExecutable.MsBuild;
      }
      return null;
    }

    private static string TryGetDotNetCommand(string targetArguments)
    {
      // Only a plain space ends the command, so "test\t--x" stays a single token and maps to
      // DotNetUnknown.
      var index = targetArguments.IndexOf(' ');
      return index < 0 ? targetArguments : targetArguments.Substring(0, index);
    }

    public static class KnownTargetExecutableNames
    {
      /// <summary>
      /// Static readonly instead of const because the value depends on the platform at run time.
      /// That is why these four are compared with string.Equals instead of being used as switch
      /// labels.
      /// </summary>
      public static readonly string Dotnet = PlatformUtil.IsRunningUnderWindows ? "dotnet.exe" : "dotnet";
      public static readonly string Mono = PlatformUtil.IsRunningUnderWindows ? "mono.exe" : "mono";
      public static readonly string MonoSGen = PlatformUtil.IsRunningUnderWindows ? "mono-sgen.exe" : "mono-sgen";
      public static readonly string UnityEditor = PlatformUtil.IsRunningUnderWindows ? "unity.exe" : "unity";
      public const string NUnitConsole = "nunit-console.exe";
      public const string NUnit3Console = "nunit3-console.exe";
      public const string XUnitConsole = "xunit.console.exe";
      public const string TeamCityNUnitRunner = "jetbrains.buildserver.nunitlauncher.exe";
      public const string VsTestConsole = "vstest.console.exe";
      public const string MsBuild = "msbuild.exe";
    }

    private static class KnownDotNetCommands
    {
      public const string Test = "test";
      public const string VsTest = "vstest";
      public const string Build = "build";
      public const string MsBuild = "msbuild";
    }
  }
}
