// Stand-in for the service installers of System.ServiceProcess and System.Configuration.Install:
// installing writes the service's record where the stand-in service control manager keeps it.
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.ServiceProcess;
using Scm = System.ServiceProcess.ServiceControlManager;

namespace System.Configuration.Install
{
  public class InstallContext
  {
    private readonly string myLogFile;

    /// <summary>
    /// This stub ignores commandLine, unlike .NET's InstallContext, which parses its /name=value
    /// switches into Parameters, so here Parameters starts empty.
    /// </summary>
    public InstallContext(string logFilePath, string[] commandLine)
    {
      myLogFile = logFilePath;
    }

    public StringDictionary Parameters { get; } = new StringDictionary();

    public void LogMessage(string message)
    {
      if (!string.IsNullOrEmpty(myLogFile))
        File.AppendAllText(myLogFile, message + Environment.NewLine);
    }
  }

  public class Installer : IDisposable
  {
    public InstallContext Context { get; set; }
    public Installer Parent { get; set; }

    public void Dispose()
    {
    }
  }
}

namespace System.ServiceProcess
{
  using System.Configuration.Install;

  /// <summary>
  /// Of .NET's accounts only LocalSystem is defined here, with its value 2.
  /// </summary>
  public enum ServiceAccount
  {
    LocalSystem = 2
  }

  /// <summary>
  /// Of .NET's start modes only Manual is defined here, with its value 3.
  /// </summary>
  public enum ServiceStartMode
  {
    Manual = 3
  }

  public class ServiceProcessInstaller : Installer
  {
    public ServiceAccount Account { get; set; }
  }

  public class ServiceInstaller : Installer
  {
    public string ServiceName { get; set; }
    public string DisplayName { get; set; }
    public string Description { get; set; }
    public ServiceStartMode StartType { get; set; }

    /// <summary>Records the service; its program is the context's "assemblypath".</summary>
    public void Install(IDictionary stateSaver)
    {
      Context.LogMessage($"Installing service {ServiceName}...");
      var record = Scm.FileOf(ServiceName, ".service");
      if (File.Exists(record))
        throw new Win32Exception(1073, "The specified service already exists.");
      Directory.CreateDirectory(Scm.Folder);
      File.WriteAllLines(record, new[]
      {
        "ServiceName=" + ServiceName, "DisplayName=" + DisplayName, "Description=" + Description,
        "BinaryPath=" + Context.Parameters["assemblypath"], "StartType=" + StartType, "Account=" + (Parent as ServiceProcessInstaller)?.Account
      });
      Context.LogMessage($"Service {ServiceName} has been successfully installed.");
    }

    public void Commit(IDictionary savedState)
    {
    }

    /// <summary>Stops the service if it runs, then removes its record and state.</summary>
    public void Uninstall(IDictionary savedState)
    {
      Context.LogMessage($"Removing service {ServiceName}...");
      using (var service = new ServiceController(ServiceName))
        if (service.Status != ServiceControllerStatus.Stopped)
        {
          Context.LogMessage($"Stopping service {ServiceName}...");
          if (service.Status != ServiceControllerStatus.StopPending)
            service.Stop();
          service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(60));
        }
      foreach (var extension in new[] { ".service", ".pid", ".running", ".stop" })
        File.Delete(Scm.FileOf(ServiceName, extension));
      Context.LogMessage($"Service {ServiceName} was successfully removed from the system.");
    }
  }
}
