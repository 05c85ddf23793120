/*
 * Fixed catalogue of the executables the cover command recognises, each pairing a display name
 * with TargetExecutableProperties flags. The constructor is private, so only these static
 * instances exist. Callers such as MonoFiltersProvider and VsTestConsoleProcessChecker therefore
 * compare them with ==, which is reference equality here. The extension methods turn the flags
 * into the questions that filter providers ask.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal class KnownTargetExecutable
  {
    /// <summary>
    /// Used for any dotnet invocation whose first argument is not a known command. It keeps
    /// CanBuild, so the build filters still apply to it.
    /// </summary>
    public static KnownTargetExecutable DotNetUnknown =
      new KnownTargetExecutable("Unknown dotnet command",
        TargetExecutableProperties.DotNetCore | TargetExecutableProperties.CanBuild);

    public static KnownTargetExecutable DotNetTest =
      new KnownTargetExecutable("dotnet test",
        TargetExecutableProperties.DotNetCore | TargetExecutableProperties.CanBuild |
        TargetExecutableProperties.NUnitRunner | TargetExecutableProperties.XUnitRunner |
        TargetExecutableProperties.MsTestRunner);

    /// <summary>
    /// Unlike dotnet test, vstest lacks CanBuild, so BuildFiltersProvider does not apply to it.
    /// </summary>
    public static KnownTargetExecutable DotNetVsTest =
      new KnownTargetExecutable("dotnet vstest",
        TargetExecutableProperties.DotNetCore | TargetExecutableProperties.NUnitRunner |
        TargetExecutableProperties.XUnitRunner | TargetExecutableProperties.MsTestRunner);

    public static KnownTargetExecutable DotNetBuild =
      new KnownTargetExecutable("dotnet build",
        TargetExecutableProperties.DotNetCore | TargetExecutableProperties.CanBuild);

    public static KnownTargetExecutable DotNetMsBuild =
      new KnownTargetExecutable("dotnet msbuild",
        TargetExecutableProperties.DotNetCore | TargetExecutableProperties.CanBuild |
        TargetExecutableProperties.NUnitRunner | TargetExecutableProperties.XUnitRunner |
        TargetExecutableProperties.MsTestRunner);

    public static KnownTargetExecutable VsTestConsole =
      new KnownTargetExecutable("vstest.console.exe", TargetExecutableProperties.TestRunner);

    public static KnownTargetExecutable NUnitConsole =
      new KnownTargetExecutable("NUnit console", TargetExecutableProperties.NUnitRunner);

    public static KnownTargetExecutable TeamCityNUnitRunner =
      new KnownTargetExecutable("TeamCity NUnit runner", TargetExecutableProperties.NUnitRunner);

    public static KnownTargetExecutable XUnitConsole =
      new KnownTargetExecutable("xUnit console", TargetExecutableProperties.XUnitRunner);

    public static KnownTargetExecutable MsBuild =
      new KnownTargetExecutable("msbuild.exe",
        TargetExecutableProperties.CanBuild | TargetExecutableProperties.NUnitRunner |
        TargetExecutableProperties.XUnitRunner | TargetExecutableProperties.MsTestRunner);

    /// <summary>
    /// Has no flags at all, so it matches none of the flag-based providers; MonoFiltersProvider
    /// selects it by identity instead.
    /// </summary>
    public static KnownTargetExecutable Mono = new KnownTargetExecutable("mono", 0);
    public static KnownTargetExecutable UnityEditor = new KnownTargetExecutable("Unity Editor", TargetExecutableProperties.TestRunner);
    private readonly string myName;

    private KnownTargetExecutable(string name, TargetExecutableProperties properties)
    {
      myName = name;
      Properties = properties;
    }

    public TargetExecutableProperties Properties { get; }

    /// <summary>
    /// This display name, such as "dotnet test", is what VsTestConsoleProcessChecker puts into its
    /// warning.
    /// </summary>
    public override string ToString()
    {
      return myName;
    }
  }

  internal static class KnownTargetExecutableExtensions
  {
    public static bool IsTestRunner(this KnownTargetExecutable targetExecutable)
    {
      // True when any bit of TestRunner is set, whereas IsDotNetCore uses HasFlag and needs every
      // bit of DotNetCore.
      return (targetExecutable.Properties & TargetExecutableProperties.TestRunner) != 0;
    }

    public static bool IsDotNetCore(this KnownTargetExecutable targetExecutable)
    {
      return targetExecutable.Properties.HasFlag(TargetExecutableProperties.DotNetCore);
    }
  }
}
