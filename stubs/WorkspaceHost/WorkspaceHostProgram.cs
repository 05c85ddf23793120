// Stand-in for the vendor's workspace host process: serves one workspace's services to the remote
// server that started it, on the pipe named by the workspace id (see NamedPipes), until its input closes.
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using JetBrains.Common.WCF;
using JetBrains.Common.WCF.Host;
using JetBrains.dotCover.Core.Workspaces.Model.External;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.ExternalWorkspace;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.UnitTesting;
using JetBrains.dotCover.Workspace.Contract.WorkspaceCore;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.WorkspaceHost
{
  public static class WorkspaceHostProgram
  {
    public static int Main(string[] args)
    {
      if (args.Length != 1)
      {
        Console.Error.WriteLine("Usage: JetBrains.dotCover.WorkspaceHost.exe <workspace id>");
        return 2;
      }
      // A background process of the server, in its process group: a terminal's Ctrl-C is the server's,
      // whose stop ends this host by closing its input.
      signal(2 /* SIGINT */, (IntPtr) 1 /* SIG_IGN */);
      var workspaceId = new WorkspaceId(args[0]);
      using (var lifetime = new LifetimeDefinition())
      {
        var address = new Uri($"net.tcp://127.0.0.1:{FreePort()}/");
        var hosts = new HostsPool(lifetime, address.ToString());
        var services = new WorkspaceServices(Console.WriteLine);
        foreach (var contract in new[] { typeof(IAvailabilityCheckService), typeof(IProgressService),
                   typeof(ISignalReceiverRegistrationService), typeof(IWorkspaceSnapshotManager), typeof(IUnitTestSessionsManager) })
          hosts.AddService(new ServiceEntry
          {
            Service = services, ContractType = contract, ConcurrencyMode = ConcurrencyMode.Multiple,
            RelativeServiceAddress = WorkspaceServiceAddressHelper.GetRelativeServiceAddress(workspaceId, contract)
          }, false);
        hosts.Open();
        NamedPipes.Publish(lifetime, workspaceId.ToString(), address);
        Console.WriteLine(WorkspaceHostProcessStarter.ReadyLine);
        while (Console.ReadLine() != null) { }
      }
      return 0;
    }

    [DllImport("libc")]
    private static extern IntPtr signal(int signum, IntPtr handler);

    private static int FreePort()
    {
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      var port = ((IPEndPoint) probe.LocalEndpoint).Port;
      probe.Stop();
      return port;
    }
  }
}
