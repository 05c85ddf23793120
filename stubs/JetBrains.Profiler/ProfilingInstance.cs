// Stand-in for the profiler core's JetBrains.ProfilingInstance: a running profiling session, the
// commands it passes to the cores, and what it reports about a profiled process.
using System;

namespace JetBrains.ProfilingInstance
{
  /// <summary>Given how long to wait, returns the exit code of the profiled process, or null.</summary>
  public delegate int? ExitCodeGetter(TimeSpan timeout);

  public enum MeasureCoreCommand
  {
    Start,
    Pause,
    DetachAllImmediately
  }

  /// <summary>A profiling session as the remote server's launcher hands it out.</summary>
  public interface IProfilingInstance
  {
    /// <summary>Ends every profiled process of the session.</summary>
    void KillAllCores();
  }

  public interface IMeasureProfilingInstance
  {
    /// <summary>Sends the command to the connected cores, or keeps it until a core connects.</summary>
    void ExecuteOrQueueCoreCommand(MeasureCoreCommand command);

    void WaitForProfilingFinished();
  }

  public class ProfileeProcessInfo
  {
    public ProfileeProcessInfo(int processId, string executable, string commandLine)
    {
      ProcessId = processId;
      Executable = executable;
      CommandLine = commandLine;
    }

    public int ProcessId { get; }
    public string Executable { get; }
    public string CommandLine { get; }
  }
}
