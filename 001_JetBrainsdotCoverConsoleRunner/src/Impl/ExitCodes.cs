/*
 * Process exit codes: zero for success and a distinct negative value for each kind of failure.
 */
namespace JetBrains.dotCover.ConsoleRunner.Impl
{
  internal static class ExitCodes
  {
    public const int Ok = 0;
    public const int ValidationProblems = -1;
    public const int ExecutionProblems = -2;
    public const int NonZeroExitCodeInApplicationBeingAnalysed = -3;
    public const int UnhandledException = -10;
  }
}
