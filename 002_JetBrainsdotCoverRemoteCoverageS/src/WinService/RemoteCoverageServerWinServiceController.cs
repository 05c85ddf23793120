/*
 * Manages the Windows service registration for the server through the service control manager.
 * Install and uninstall build a ServiceInstaller for the running executable, set to run under
 * LocalSystem with manual start and to log to a file next to the executable. Start, stop and
 * status open a ServiceController for the service name. Each public method first checks the
 * installed services, writes progress through the message writer, and returns false for the
 * failures it catches. Start and stop wait up to 60 seconds for the target state.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using JetBrains.dotCover.RemoteCoverageServer.Infrastructure;
using JetBrains.Util;

namespace JetBrains.dotCover.RemoteCoverageServer.WinService
{
  internal static class RemoteCoverageServerWinServiceController
  {
    /// <summary>
    /// ServiceName is the key the service control manager and the running service use;
    /// WinServiceName only appears in messages.
    /// </summary>
    public const string ServiceName = "dotCoverRCS";
    public const string WinServiceName = "JetBrains dotCover Remote Coverage Server";
    private const int StartServiceTimeout = 60000;
    private const int StopServiceTimeout = 60000;

    private static bool ServiceIsInstalled()
    {
      // The comparison is an exact, case-sensitive string match against every installed service.
      return ServiceController.GetServices().Any(s => s.ServiceName == ServiceName);
    }

    private static ServiceInstaller CreateServiceInstaller(string logFileSuffix)
    {
      // A suffix is required because the log path is the executable's full path with the suffix
      // appended; for example, 'X.exe' with '.install.log' gives 'X.exe.install.log'.
      if (String.IsNullOrEmpty(logFileSuffix))
        throw new ArgumentException("logFileSuffix should not be empty");
      string assemblyPath = Assembly.GetExecutingAssembly().GetPath().FullPath;
      string logFile = assemblyPath + logFileSuffix;
      // The service account comes from this parent process installer.
      var processInstaller = new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem };
      var installer = new ServiceInstaller
      {
        Parent = processInstaller,
        ServiceName = ServiceName,
        DisplayName = "JetBrains dotCover Remote Coverage Server",
        Description = "Runs tests, performs coverage analysis, hosts coverage results",
        StartType = ServiceStartMode.Manual,
        Context = new InstallContext(logFile, null)
      };
      // assemblypath tells the installer which executable to register. Here it is this executable,
      // so the service control manager runs this same Main in service mode.
      installer.Context.Parameters["assemblypath"] = assemblyPath;
      return installer;
    }

    public static bool InstallService(IMessageWriter messageWriter)
    {
      messageWriter.WriteMessage("Installing service '{0}'...", WinServiceName);
      using (ServiceInstaller installer = CreateServiceInstaller(".install.log"))
      {
        try
        {
          // Install and Commit must be passed the same state dictionary.
          IDictionary savedState = new Hashtable();
          installer.Install(savedState);
          installer.Commit(savedState);
        }
        catch (Exception e)
        {
          messageWriter.WriteMessage("Failed to install service '{0}'. {1}", WinServiceName, e.Message);
          messageWriter.WriteInternalException(e);
          return false;
        }
      }
      // Success is confirmed by querying the installed services again, not only by Install
      // returning.
      if (ServiceIsInstalled())
      {
        messageWriter.WriteMessage("Service '{0}' has been successfully installed.", WinServiceName);
        return true;
      }
      messageWriter.WriteMessage("Failed to install service '{0}'.", WinServiceName);
      return false;
    }

    public static bool StartService(IMessageWriter messageWriter, string[] args)
    {
      if (!ServiceIsInstalled())
      {
        messageWriter.WriteMessage("Service is not installed.");
        return false;
      }
      using (var service = new ServiceController(ServiceName))
      {
        // Starting a service that is already running counts as a failure and returns false.
        if (service.Status == ServiceControllerStatus.Running)
        {
          messageWriter.WriteMessage("Service is already running.");
          return false;
        }
        messageWriter.WriteMessage("Starting service '{0}'...", WinServiceName);
        try
        {
          service.Start(args);
          // If Running is not reached within 60 seconds, WaitForStatus throws, and the catch below
          // reports the failure.
          service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(StartServiceTimeout));
        }
        catch (Exception e)
        {
          messageWriter.WriteMessage("Failed to start service '{0}'. {1}", WinServiceName, e.Message);
          messageWriter.WriteInternalException(e);
          return false;
        }
      }
      messageWriter.WriteMessage("Service '{0}' has been successfully started.", WinServiceName);
      return true;
    }

    public static bool UninstallService(IMessageWriter messageWriter)
    {
      if (!ServiceIsInstalled())
      {
        messageWriter.WriteMessage("Service is not installed.");
        return false;
      }
      messageWriter.WriteMessage("Uninstalling service '{0}' ({1})...", WinServiceName, ServiceName);
      // A fresh installer with the same name and executable path is built for removal, and it logs
      // to a separate .uninstall.log file.
      using (ServiceInstaller installer = CreateServiceInstaller(".uninstall.log"))
      {
        try
        {
          installer.Uninstall(null);
        }
        catch (Exception e)
        {
          messageWriter.WriteMessage("Failed to uninstall service '{0}'. {1}", WinServiceName, e.Message);
          messageWriter.WriteInternalException(e);
          return false;
        }
      }
      messageWriter.WriteMessage("Service '{0}' has been successfully uninstalled.", WinServiceName);
      return true;
    }

    public static bool StopService(IMessageWriter messageWriter)
    {
      if (!ServiceIsInstalled())
      {
        messageWriter.WriteMessage("Service is not installed.");
        return false;
      }
      using (var service = new ServiceController(ServiceName))
      {
        // Any state other than Running, such as StartPending or Paused, is reported as not
        // running.
        if (service.Status != ServiceControllerStatus.Running)
        {
          messageWriter.WriteMessage("Service is not running.");
          return false;
        }
        messageWriter.WriteMessage("Stopping service '{0}'...", WinServiceName);
        try
        {
          service.Stop();
          service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(StopServiceTimeout));
        }
        catch (Exception e)
        {
          messageWriter.WriteMessage("Failed to stop service '{0}'. {1}", WinServiceName, e.Message);
          messageWriter.WriteInternalException(e);
          return false;
        }
      }
      messageWriter.WriteMessage("Service '{0}' has been successfully stopped.", WinServiceName);
      return true;
    }

    /// <summary>
    /// Returns false only when the service is not installed; the status command turns that into
    /// CANT_EXEC_COMMAND.
    /// </summary>
    public static bool GetServiceStatus(IMessageWriter messageWriter)
    {
      if (!ServiceIsInstalled())
      {
        messageWriter.WriteMessage("Service '{0}' is not installed.", WinServiceName);
        return false;
      }
      using (var service = new ServiceController(ServiceName))
      {
        // Writes the status enum's name, for example 'Stopped' or 'Running'.
        messageWriter.WriteMessage("Service status: {0}", service.Status);
      }
      return true;
    }
  }
}
