// Stand-in for System.ServiceProcess.ServiceBase: Run serves the service in the process that the
// stand-in service control manager started, until a stop is asked for.
using System.IO;
using System.Threading;
using Scm = System.ServiceProcess.ServiceControlManager;

namespace System.ServiceProcess
{
  public class ServiceBase
  {
    private int myStopped;

    public string ServiceName { get; set; }
    public bool CanStop { get; set; }
    public bool AutoLog { get; set; }
    public int ExitCode { get; set; }

    protected virtual void OnStart(string[] args)
    {
    }

    protected virtual void OnStop()
    {
    }

    /// <summary>Calls OnStart with the start arguments, then OnStop once a stop is asked for.</summary>
    public static void Run(ServiceBase service)
    {
      try
      {
        service.OnStart((string[]) AppDomain.CurrentDomain.GetData(Scm.ArgumentsKey) ?? new string[0]);
      }
      catch (Exception e)
      {
        Console.Error.WriteLine("Service cannot be started (exit code {0}). {1}", service.ExitCode, e);
        return;
      }
      File.WriteAllText(Scm.FileOf(service.ServiceName, ".running"), "");
      service.Log("Service started successfully.");
      while (service.myStopped == 0 && !File.Exists(Scm.FileOf(service.ServiceName, ".stop")))
        Thread.Sleep(200);
      service.Stop();
    }

    public void Stop()
    {
      if (Interlocked.Exchange(ref myStopped, 1) == 1)
        return;
      OnStop();
      Log("Service stopped successfully.");
    }

    private void Log(string message)
    {
      if (AutoLog)
        Console.WriteLine(message);
    }
  }
}
