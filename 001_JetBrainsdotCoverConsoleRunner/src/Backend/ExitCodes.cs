/*
 * Defines the process exit codes. On Windows failures are negative. Elsewhere each is 256 plus the
 * Windows value, the same low byte that a POSIX exit status keeps, so -1 becomes 255 and -10
 * becomes 246.
 */
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend
{
  public static class ExitCodes
  {
    public const int Ok = 0;

    public static readonly int ValidationProblems = PlatformUtil.IsRunningUnderWindows ? -1 : 255;
    public static readonly int ExecutionProblems = PlatformUtil.IsRunningUnderWindows ? -2 : 254;
    public static readonly int NonZeroExitCodeInApplicationBeingAnalyzed = PlatformUtil.IsRunningUnderWindows ? -3 : 253;
    public static readonly int Timeout = PlatformUtil.IsRunningUnderWindows ? -4 : 252;
    public static readonly int UnhandledException = PlatformUtil.IsRunningUnderWindows ? -10 : 246;
  }
}
