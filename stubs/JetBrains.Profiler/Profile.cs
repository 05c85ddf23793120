// Stand-in for the profiler core's JetBrains.Profiler.Profile* and Identities namespaces: what a
// profiling session reports (logs and snapshots written) and how dotCover watches it start.
using System;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ProfilingInstance;
using JetBrains.Util;

namespace JetBrains.Profiler.Identities
{
  /// <summary>Identifies one profiler core (one profiled process).</summary>
  public class CoreIdentity
  {
  }
}

namespace JetBrains.Profiler.Profile
{
  public enum LogSource
  {
    EmbeddedProfiler
  }

  public class LogDoneEventArgs : EventArgs
  {
    public LogDoneEventArgs(LogSource logSource, FileSystemPath logFile)
    {
      LogSource = logSource;
      LogFile = logFile;
    }

    public LogSource LogSource { get; }
    public FileSystemPath LogFile { get; }
  }

  public class SnapshotDoneEventArgs : EventArgs
  {
    public SnapshotDoneEventArgs(FileSystemPath indexFile)
    {
      IndexFile = indexFile;
    }

    public FileSystemPath IndexFile { get; }
  }
}

namespace JetBrains.Profiler.Profile.Bridge
{
  /// <summary>A profiler core asks to connect; setting Cancel declines that process.</summary>
  public class CoreConnectingEventArgs : EventArgs
  {
    public CoreConnectingEventArgs(ProfileeProcessInfo profileeProcessInfo)
    {
      ProfileeProcessInfo = profileeProcessInfo;
    }

    public ProfileeProcessInfo ProfileeProcessInfo { get; }
    public bool Cancel { get; set; }
  }

  public interface IHostProfileSubscription
  {
    ISignal<CoreConnectingEventArgs> Connecting { get; }
  }

  /// <summary>Gets to subscribe to the host's events before profiling starts.</summary>
  public interface ICustomProfilingViewer
  {
    void BeforeProfilingStarted(Lifetime profilerLifetime, IHostProfileSubscription hostProfileSubscription);
  }
}
