/*
 * Excludes build tooling from coverage for any target whose properties include CanBuild. It adds
 * exclude filters for MSBuild, VBCSCompiler and NuGet.* names. Unlike the other filter providers
 * here, it also asks for whole processes to be excluded when they look like MSBuild or a compiler.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using JetBrains.Application;
using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  [ShellComponent]
  internal class BuildFiltersProvider : ITargetExecutableSpecificFiltersProvider
  {
    /// <summary>
    /// The pattern is not anchored and ignores case, so "/usr/share/dotnet/dotnet
    /// /usr/share/dotnet/sdk/MSBuild.dll -nologo" matches: "dotnet" appears somewhere before a
    /// space that is later followed by MSBuild.dll.
    /// </summary>
    private static readonly Regex ourDotNetMsBuildRegex = new Regex(@"dotnet.* .*MSBuild\.dll", RegexOptions.IgnoreCase);
    private static readonly Regex ourDotNetVbcsCompilerRegex =
      new Regex(@"dotnet.* .*VBCSCompiler\.dll", RegexOptions.IgnoreCase);

    private static readonly Regex ourDotNetCompilerRegex =
      new Regex(@"dotnet.* .*csc\.dll", RegexOptions.IgnoreCase);

    public bool IsApplicable(KnownTargetExecutable targetExecutable)
    {
      return targetExecutable.Properties.HasFlag(TargetExecutableProperties.CanBuild);
    }

    public IEnumerable<CoverageFilter> GetExcludeCoverageFilters()
    {
      yield return new CoverageFilter("MSBuild", "*", "*", "*", true);
      yield return new CoverageFilter("VBCSCompiler", "*", "*", "*", true);
      yield return new CoverageFilter("NuGet.*", "*", "*", "*", true);
    }

    public bool ShouldExcludeProcess(string executable, string commandLine)
    {
      // A native MSBuild is recognised by its file name alone; "C:\Tools\MSBuild.exe" gives
      // "MSBuild". Only when that fails is commandLine tested, and there it must not be null,
      // since Regex.IsMatch throws on null.
      if (string.Equals(Path.GetFileNameWithoutExtension(executable), "msbuild", System.StringComparison.OrdinalIgnoreCase))
        return true;

      return ourDotNetMsBuildRegex.IsMatch(commandLine) ||
             ourDotNetVbcsCompilerRegex.IsMatch(commandLine) ||
             ourDotNetCompilerRegex.IsMatch(commandLine);
    }
  }
}
