/*
 * Checks a process against the target the user chose. vstest.console, whether run as
 * vstest.console.exe or through dotnet exec, is accepted only under a matching target; otherwise
 * the method returns false with a warning message. Every other process passes with a null message.
 */
using System.IO;
using System.Text.RegularExpressions;
using JetBrains.Annotations;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal class VsTestConsoleProcessChecker : IProfileeProcessChecker
  {
    private const string ErrorMessage =
      "You are trying to perform coverage analysis of {0} via {1}: coverage results may be inconsistent.\n" +
      "To get consistent results, perform coverage analysis of {0} directly (by specifying it as a --TargetExecutable)";

    private static readonly Regex ourDotNetVsTestConsoleRegex =
      new Regex(@"dotnet.* exec .*vstest\.console\.dll", RegexOptions.IgnoreCase);

    public bool IsSupportedTargetExecutableForProcess(string processExecutable, string processCommandLine,
      string targetExecutableName,
      KnownTargetExecutable knownTargetExecutable, out string message)
    {
      message = null;
      // Matched on file name only and ignoring case, so the directory does not matter.
      var processExecutableName = Path.GetFileName(processExecutable);
      if (string.Equals(processExecutableName, KnownTargetExecutableDetector.KnownTargetExecutableNames.VsTestConsole,
        System.StringComparison.OrdinalIgnoreCase))
      {
        if (knownTargetExecutable == KnownTargetExecutable.VsTestConsole)
          return true;

        // For example, a target msbuild.exe detected as MsBuild gives "...coverage analysis of
        // vstest.console.exe via msbuild.exe...".
        message = string.Format(ErrorMessage, processExecutableName,
          GetPresentableTargetExecutableName(targetExecutableName, knownTargetExecutable));
        return false;
      }

      // processCommandLine must not be null here, since Regex.IsMatch throws on null. "dotnet exec
      // /sdk/vstest.console.dll --port:1" matches; a line without " exec " does not.
      if (ourDotNetVsTestConsoleRegex.IsMatch(processCommandLine))
      {
        if (knownTargetExecutable == KnownTargetExecutable.DotNetTest ||
            knownTargetExecutable == KnownTargetExecutable.DotNetVsTest)
          return true;

        message = string.Format(ErrorMessage, ".NET Core tests",
          GetPresentableTargetExecutableName(targetExecutableName, knownTargetExecutable));
        return false;
      }

      message = null;
      return true;
    }

    private static string GetPresentableTargetExecutableName(
      string targetExecutableName,
      [CanBeNull] KnownTargetExecutable knownTargetExecutable)
    {
      // Falls back to the raw name when detection found nothing or only DotNetUnknown, so the
      // message names the actual executable instead of "Unknown dotnet command".
      return knownTargetExecutable == null || knownTargetExecutable == KnownTargetExecutable.DotNetUnknown
        ? targetExecutableName
        : knownTargetExecutable.ToString();
    }
  }
}
