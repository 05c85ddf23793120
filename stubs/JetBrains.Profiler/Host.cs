// Stand-in for the profiler core's JetBrains.Profiler.Host: the alerts the profiler host raises.
using System;

namespace JetBrains.Profiler.Host
{
  public enum AlertSeverity
  {
    Info,
    Warning,
    Error,
    INFO = Info
  }

  public class AlertEventArgs : EventArgs
  {
    public AlertEventArgs(DateTime dateTime, AlertSeverity severity, string message, uint hResult)
    {
      DateTime = dateTime;
      Severity = severity;
      Message = message;
      HResult = hResult;
    }

    public DateTime DateTime { get; }
    public AlertSeverity Severity { get; }
    public string Message { get; }
    public uint HResult { get; }
  }
}
