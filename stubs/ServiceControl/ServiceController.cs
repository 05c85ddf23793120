// Stand-in for System.ServiceProcess.ServiceController: lists, starts, stops and watches the
// services that the stand-in service control manager keeps.
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Scm = System.ServiceProcess.ServiceControlManager;

namespace System.ServiceProcess
{
  /// <summary>
  /// This stub lacks .NET's ContinuePending, PausePending and Paused; the four values it has match
  /// .NET's.
  /// </summary>
  public enum ServiceControllerStatus
  {
    Stopped = 1,
    StartPending = 2,
    StopPending = 3,
    Running = 4
  }

  public class ServiceController : IDisposable
  {
    public ServiceController(string name)
    {
      ServiceName = name;
    }

    public string ServiceName { get; }

    public static ServiceController[] GetServices() => !Directory.Exists(Scm.Folder) ? new ServiceController[0] :
      Directory.GetFiles(Scm.Folder, "*.service").Select(f => new ServiceController(Path.GetFileNameWithoutExtension(f))).ToArray();

    /// <summary>Follows the service's process: Stopped once it has ended.</summary>
    public ServiceControllerStatus Status
    {
      // Each read checks the files anew; .NET's ServiceController caches Status until Refresh,
      // which this stub does not have.
      get
      {
        Scm.ReadRecord(ServiceName);
        var pidFile = Scm.FileOf(ServiceName, ".pid");
        var key = File.Exists(pidFile) ? File.ReadAllText(pidFile) : "";
        if (key == "" || Scm.ProcessKey(int.Parse(key.Split(' ')[0])) != key)
          return ServiceControllerStatus.Stopped;
        if (File.Exists(Scm.FileOf(ServiceName, ".stop")))
          return ServiceControllerStatus.StopPending;
        return File.Exists(Scm.FileOf(ServiceName, ".running")) ? ServiceControllerStatus.Running : ServiceControllerStatus.StartPending;
      }
    }

    /// <summary>Runs the service host (this assembly) on the recorded program, in its folder.</summary>
    public void Start(string[] args)
    {
      // Only the Start that takes arguments exists here; .NET also has one without.
      if (Status != ServiceControllerStatus.Stopped)
        throw new InvalidOperationException($"Cannot start service {ServiceName} on computer '.'.");
      File.Delete(Scm.FileOf(ServiceName, ".stop"));
      File.Delete(Scm.FileOf(ServiceName, ".running"));
      var words = new[] { "--debug", typeof(ServiceController).Assembly.Location, ServiceName }.Concat(args);
      var info = new ProcessStartInfo("mono", string.Join(" ", words.Select(w => "\"" + w.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")))
        { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(Scm.ReadRecord(ServiceName)["BinaryPath"]) };
      info.EnvironmentVariables[Scm.StateVariable] = Scm.Folder;
      using (var process = Process.Start(info))
        File.WriteAllText(Scm.FileOf(ServiceName, ".pid"), Scm.ProcessKey(process.Id) ?? "");
    }

    /// <summary>Asks the service to stop; its ServiceBase.Run watches for the request.</summary>
    public void Stop()
    {
      if (Status == ServiceControllerStatus.Stopped)
        throw new InvalidOperationException($"Cannot stop {ServiceName} service on computer '.'.");
      File.WriteAllText(Scm.FileOf(ServiceName, ".stop"), "");
    }

    /// <summary>Also fails at once when the process ends while it is awaited running.</summary>
    public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
    {
      var watch = Stopwatch.StartNew();
      for (var status = Status; status != desiredStatus; status = Status)
      {
        if (desiredStatus == ServiceControllerStatus.Running && status == ServiceControllerStatus.Stopped)
          throw new InvalidOperationException($"The service process has ended; see {Scm.FileOf(ServiceName, ".log")}.");
        if (watch.Elapsed > timeout)
          throw new TimeoutException("Time out has expired and the operation has not been completed.");
        Thread.Sleep(200);
      }
    }

    public void Dispose()
    {
    }
  }
}
