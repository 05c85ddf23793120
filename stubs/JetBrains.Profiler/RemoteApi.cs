// Stand-in for the profiler core's JetBrains.Profiler.Windows.RemoteApi: an endpoint that profiler
// cores connect to, and the callbacks through which its owner accepts and drives each core. Plain:
// the endpoint lives in this process, and its cores record what they are told (see RemoteCore).
using System;
using System.Collections.Generic;
using System.Net;
using JetBrains.Profiler.Host;

namespace JetBrains.Profiler.Windows.RemoteApi
{
  public enum RemoteProfileMode
  {
    EventDriven
  }

  public enum CoreRemoteProfileState
  {
    Profiling,
    Paused,
    StoppedWithError,
    StoppedWithSuccess
  }

  public enum MeasureStopMode
  {
    SaveSnapshot
  }

  public class RemoteRuntimeInfo
  {
    public string Type { get; set; }
    public string Version { get; set; }
  }

  /// <summary>What a connecting core tells about its process.</summary>
  public class RemoteConnectionInfo
  {
    public uint ProcessId { get; set; }
    public string FileName { get; set; }
    public string CommandLine { get; set; }
    public Guid CoreGuid { get; set; }
    public bool IsFirstProcess { get; set; }
    public string ProfileInfo { get; set; }
    public RemoteRuntimeInfo Runtime { get; set; }
    public IEnumerable<string> EnvironmentVariables { get; set; }
  }

  public class AlertArgs : EventArgs
  {
    public DateTime DateTime { get; }
    public AlertSeverity Severity { get; }
    public string Message { get; }
    public uint Hresult { get; }
  }

  public interface IAcceptParameters
  {
    RemoteConnectionInfo ConnectionInfo { get; }
  }

  public interface IMeasureAcceptParameters : IAcceptParameters
  {
    /// <summary>The core starts collecting as soon as it is loaded; a null group means the default one.</summary>
    void SetStartImmediately(string groupName);
  }

  public interface ICoreRemoteProfile
  {
    RemoteConnectionInfo ConnectionInfo { get; }
  }

  public interface IMeasureCoreRemoteProfile : ICoreRemoteProfile
  {
    void Start(string groupName);
    void Stop(MeasureStopMode mode);
  }

  public interface IRemoteProfileCallbacks
  {
    /// <summary>False declines the connecting core.</summary>
    bool Accept(IAcceptParameters parameters);

    void StateChanged(CoreRemoteProfileState state, ICoreRemoteProfile core);
  }

  public interface IRemoteProfile
  {
    EndPoint EndPoint { get; }
    void Close();
  }

  public static class RemoteProfileFactory
  {
    private static readonly Dictionary<string, RemoteProfile> ourOpen = new Dictionary<string, RemoteProfile>();
    private static int ourCount;

    /// <summary>
    /// Opens an endpoint that cores connect to and reports them to the callbacks. Here the cores are
    /// the Mono processes of a coverage session in this process: its launcher finds the endpoint
    /// (Find) and connects them.
    /// </summary>
    public static IRemoteProfile Create(RemoteProfileMode mode, IRemoteProfileCallbacks callbacks)
    {
      lock (ourOpen)
      {
        var profile = new RemoteProfile(new InProcessEndPoint(++ourCount), callbacks);
        ourOpen[profile.EndPoint.ToString()] = profile;
        return profile;
      }
    }

    /// <summary>The open remote profile at this endpoint, or null.</summary>
    public static RemoteProfile Find(string endPoint)
    {
      lock (ourOpen)
        return ourOpen.TryGetValue(endPoint ?? "", out var profile) ? profile : null;
    }

    internal static void Remove(RemoteProfile profile)
    {
      lock (ourOpen)
        ourOpen.Remove(profile.EndPoint.ToString());
    }
  }

  /// <summary>An endpoint inside this process.</summary>
  public sealed class InProcessEndPoint : EndPoint
  {
    private readonly int myId;

    public InProcessEndPoint(int id) { myId = id; }

    public override string ToString() => "inproc://remote-profile/" + myId;
  }

  /// <summary>
  /// Offers each connecting core to its owner, and reports core states to it. States are reported
  /// outside the cores' locks, so the owner may command a core from its callbacks.
  /// </summary>
  public sealed class RemoteProfile : IRemoteProfile
  {
    private readonly IRemoteProfileCallbacks myCallbacks;
    private readonly List<RemoteCore> myCores = new List<RemoteCore>();
    private volatile bool myClosed;

    internal RemoteProfile(EndPoint endPoint, IRemoteProfileCallbacks callbacks)
    {
      EndPoint = endPoint;
      myCallbacks = callbacks;
    }

    public EndPoint EndPoint { get; }

    /// <summary>Null when the owner declines the core; else the core, profiling if the owner asked for it, else paused.</summary>
    public RemoteCore Connect(RemoteConnectionInfo info)
    {
      var accept = new AcceptParameters(info);
      if (myClosed || !myCallbacks.Accept(accept))
        return null;
      var core = new RemoteCore(this, info, accept.StartImmediately, accept.Group);
      lock (myCores)
        myCores.Add(core);
      Report(core.State, core);
      return core;
    }

    /// <summary>Reports the paused cores again: a real core reports at its process's next state change.</summary>
    public void ReportPausedCores()
    {
      RemoteCore[] cores;
      lock (myCores)
        cores = myCores.ToArray();
      foreach (var core in cores)
        if (core.State == CoreRemoteProfileState.Paused)
          Report(CoreRemoteProfileState.Paused, core);
    }

    public void Close()
    {
      myClosed = true;
      RemoteProfileFactory.Remove(this);
    }

    internal void Report(CoreRemoteProfileState state, RemoteCore core)
    {
      if (!myClosed)
        myCallbacks.StateChanged(state, core);
    }

    private sealed class AcceptParameters : IMeasureAcceptParameters
    {
      public AcceptParameters(RemoteConnectionInfo info) { ConnectionInfo = info; }

      public RemoteConnectionInfo ConnectionInfo { get; }
      public bool StartImmediately { get; private set; }
      public string Group { get; private set; }

      public void SetStartImmediately(string groupName)
      {
        StartImmediately = true;
        Group = groupName;
      }
    }
  }

  /// <summary>
  /// A core that records what it is told: whether it was ever started, and the groups (tests) it
  /// was started in, in order. Stop (save snapshot) pauses it; the coverage itself is the
  /// launcher's, taken when the core's process ends (Exited).
  /// </summary>
  public sealed class RemoteCore : IMeasureCoreRemoteProfile
  {
    private readonly RemoteProfile myProfile;
    private readonly object myLock = new object();
    private readonly List<string> myGroups = new List<string>();
    private CoreRemoteProfileState myState = CoreRemoteProfileState.Paused;
    private bool myStarted;

    internal RemoteCore(RemoteProfile profile, RemoteConnectionInfo info, bool start, string group)
    {
      myProfile = profile;
      ConnectionInfo = info;
      if (start)
        Record(group);
    }

    public RemoteConnectionInfo ConnectionInfo { get; }

    public CoreRemoteProfileState State { get { lock (myLock) return myState; } }

    public bool Started { get { lock (myLock) return myStarted; } }

    public IReadOnlyList<string> Groups { get { lock (myLock) return myGroups.ToArray(); } }

    /// <summary>Starts profiling in the group (null: the default one), or switches to it.</summary>
    public void Start(string groupName)
    {
      bool resumed;
      lock (myLock)
      {
        if (myState != CoreRemoteProfileState.Paused && myState != CoreRemoteProfileState.Profiling)
          throw new InvalidOperationException("The Core has stopped");
        resumed = myState == CoreRemoteProfileState.Paused;
        Record(groupName);
      }
      if (resumed)
        myProfile.Report(CoreRemoteProfileState.Profiling, this);
    }

    public void Stop(MeasureStopMode mode)
    {
      lock (myLock)
      {
        if (myState != CoreRemoteProfileState.Profiling)
          throw new InvalidOperationException("The Core is not profiling");
        myState = CoreRemoteProfileState.Paused;
      }
      myProfile.Report(CoreRemoteProfileState.Paused, this);
    }

    /// <summary>The core's process has ended; told once.</summary>
    public void Exited()
    {
      lock (myLock)
      {
        if (myState == CoreRemoteProfileState.StoppedWithSuccess)
          return;
        myState = CoreRemoteProfileState.StoppedWithSuccess;
      }
      myProfile.Report(CoreRemoteProfileState.StoppedWithSuccess, this);
    }

    private void Record(string group)
    {
      myState = CoreRemoteProfileState.Profiling;
      myStarted = true;
      if (group != null && !myGroups.Contains(group))
        myGroups.Add(group);
    }
  }
}
