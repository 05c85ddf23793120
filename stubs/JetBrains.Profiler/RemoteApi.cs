// Stand-in for the profiler core's JetBrains.Profiler.Windows.RemoteApi: an endpoint that profiler
// cores connect to, and the callbacks through which its owner accepts and drives each core.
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
    public AlertArgs(DateTime dateTime, AlertSeverity severity, string message, uint hresult)
    {
      DateTime = dateTime;
      Severity = severity;
      Message = message;
      Hresult = hresult;
    }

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

    void Alert(AlertArgs args, ICoreRemoteProfile core);
  }

  public interface IRemoteProfile
  {
    EndPoint EndPoint { get; }
    void Close();
  }

  public static class RemoteProfileFactory
  {
    /// <summary>Opens an endpoint that cores connect to and reports them to the callbacks.</summary>
    public static IRemoteProfile Create(RemoteProfileMode mode, IRemoteProfileCallbacks callbacks)
    {
      throw new NotImplementedException("The remote profile endpoint is not part of the profiler stand-in yet.");
    }
  }
}
