namespace JetBrains.dotCover.RemoteCoverageServer.Infrastructure
{
  /// <summary>The process exit codes that Main and the commands return.</summary>
  internal enum ErrorCode
  {
    NORMAL_RUN = ExitCodes.Ok,
    INVALID_PARAMETERS = ExitCodes.InvalidCommand,
    CANT_EXEC_COMMAND = ExitCodes.ExecutionError
  }

  internal static class ErrorCodeEx
  {
    public static int AsInt32(this ErrorCode code) => (int) code;
  }
}
