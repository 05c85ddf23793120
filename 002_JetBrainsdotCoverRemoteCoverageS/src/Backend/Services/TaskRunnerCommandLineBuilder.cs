using JetBrains.dotCover.RemoteCoverageServer.Backend.UnitTesting;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend.Services
{
  /// <summary>The command line of a task runner: where it connects back to, and the run it serves.</summary>
  internal static class TaskRunnerCommandLineBuilder
  {
    /// <summary>The runner reports <paramref name="id"/> (the run's id) in its agent packet.</summary>
    public static string BuildCommandLine(string id, int port, string runId) =>
      TaskRunnerHelpers.GetTaskRunnerArguments(port, id);
  }
}
