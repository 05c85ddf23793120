/*
 * Process exit codes: zero means success, and the negative values mean an invalid command or an
 * execution error.
 */
namespace JetBrains.dotCover.RemoteCoverageServer.Infrastructure
{
  internal static class ExitCodes
  {
    public const int Ok = 0;
    public const int InvalidCommand = -1;
    public const int ExecutionError = -2;
  }
}
