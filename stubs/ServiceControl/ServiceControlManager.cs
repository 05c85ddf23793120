// Stand-in for the Windows service control manager: keeps each installed service's record and the
// state of its process as files in one folder, and hosts a service's program as mono-service does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace System.ServiceProcess
{
  internal static class ServiceControlManager
  {
    /// <summary>Points the state at another folder (tests use their own).</summary>
    public const string StateVariable = "SERVICE_CONTROL_STATE";
    public const string ArgumentsKey = "ServiceControl.StartArguments";

    public static string Folder
    {
      get
      {
        var folder = Environment.GetEnvironmentVariable(StateVariable);
        return string.IsNullOrEmpty(folder) ? "/var/lib/service-control" : folder;
      }
    }

    /// <summary>Files of a service: .service (its record), .pid (its process), .running (OnStart is
    /// done), .stop (stop asked), .log (the process's output).</summary>
    public static string FileOf(string service, string extension) => Path.Combine(Folder, service + extension);

    public static Dictionary<string, string> ReadRecord(string service)
    {
      var file = FileOf(service, ".service");
      if (!File.Exists(file))
        throw new InvalidOperationException($"Service {service} was not found on computer '.'.");
      return File.ReadAllLines(file).Select(l => l.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]);
    }

    /// <summary>A live process's id and start time, which tell it from a later process of that id;
    /// null once it has ended.</summary>
    public static string ProcessKey(int pid)
    {
      try
      {
        var stat = File.ReadAllText($"/proc/{pid}/stat");
        var fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
        return fields[0] == "Z" ? null : pid + " " + fields[19];
      }
      catch (IOException)
      {
        return null;
      }
    }

    /// <summary>The service host: `mono ServiceControl.exe NAME START-ARGS...`. Runs the recorded
    /// program's Main in an app domain of its own, where ServiceBase.Run finds the start arguments.</summary>
    public static void Main(string[] args)
    {
      // Detached as a daemon: a session of its own, no input, output to the service's log.
      setsid();
      dup2(open("/dev/null", 0, 0), 0);
      var log = open(FileOf(args[0], ".log"), 0x441, 420); // O_WRONLY | O_CREAT | O_APPEND, 0644
      dup2(log, 1);
      dup2(log, 2);
      var binary = ReadRecord(args[0])["BinaryPath"];
      var setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(binary), ConfigurationFile = binary + ".config" };
      var domain = AppDomain.CreateDomain(args[0], null, setup);
      domain.SetData(ArgumentsKey, args.Skip(1).ToArray());
      // Ends threads the program leaves behind, as the end of a service process does.
      Environment.Exit(domain.ExecuteAssembly(binary, new string[0]));
    }

    [DllImport("libc")]
    private static extern int setsid();

    [DllImport("libc")]
    private static extern int open(string path, int flags, int mode);

    [DllImport("libc")]
    private static extern int dup2(int fd, int to);
  }
}
