using System.IO;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Identities;
using JetBrains.Profiler.Profile;
using JetBrains.Profiler.Profile.Bridge;
using JetBrains.ProfilingInstance;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface
{
  /// <summary>Receives the profiler's events; they may arrive on any thread.</summary>
  public interface IProfilerResultsHandler
  {
    void OnHostAlert(AlertEventArgs args);
    void OnCoreAlert(AlertEventArgs args, int processId, string executable);
    void OnCoreConnected(CoreIdentity coreIdentity, ProfileeProcessInfo profileeProcessInfo);
    void OnLogDone(LogDoneEventArgs args, ProfileeProcessInfo processInfo);
    void OnSnapshotDone(SnapshotDoneEventArgs args, ProfileeProcessInfo processInfo);
    void OnProfilingFinished(ExitCodeGetter exitCodeGetter);
  }

  public interface IProfilerLauncher
  {
    IMeasureProfilingInstance StartProfiling(ICoverageConfiguration configuration,
      IProfilerResultsHandler resultsHandler, ICustomProfilingViewer customProfilingViewer);
  }

  /// <summary>Reads a profiler log entry by entry; LogFileFullyConsumed follows the last entry.</summary>
  public interface ILogFileConsumer
  {
    void ConsumeEntry(string entry);
    void LogFileFullyConsumed();
  }

  public static class LoggingUtils
  {
    /// <summary>Copies a profiler log into the main log, passing each entry to the consumer if one is given.</summary>
    public static void EmbedProfilerLogIntoMainLog(string logFile, LogSource logSource, ILogFileConsumer consumer)
    {
      var logger = Logger.GetLogger("Profiler." + logSource);
      foreach (var entry in File.ReadLines(logFile))
      {
        logger.Info(entry);
        consumer?.ConsumeEntry(entry);
      }
      consumer?.LogFileFullyConsumed();
    }
  }
}
