using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using JetBrains.Common.WCF.Client;
using JetBrains.dotCover.Core.Workspaces.Model.External;
using JetBrains.dotCover.RemoteCoverageServer.Api;
using JetBrains.dotCover.Snapshot;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.ExternalWorkspace;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.WorkspaceCore;
using JetBrains.Lifetimes;
using Xunit;
using static JetBrains.dotCover.Tests.Poll;

namespace JetBrains.dotCover.Tests
{
  /// <summary>The pool of workspace host processes behind `run` (three by App.config), and a workspace bridged to a client.</summary>
  public class WorkspaceHostTests
  {
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    private sealed class Signals : ISignalTransmitter
    {
      public readonly ManualResetEvent Fired = new ManualResetEvent(false);

      public void Fire(SignalId id) => Fired.Set();
    }

    [Fact]
    public void ClientGetsWorkspaceHostAndCallsItThroughTheServer()
    {
      using (var server = new RunningServer())
      using (var lifetime = new LifetimeDefinition())
      {
        WaitFor(() => ReadyHosts(server) == 3, "three ready hosts");
        var pool = new ClientsPool(null, $"net.tcp://127.0.0.1:{server.Port}", null, null);
        var hosts = (IWorkspaceHostsService) pool.RegisterAndGetService(lifetime, typeof(IWorkspaceHostsService), "IWorkspaceHostsService", null);
        // A host is handed out once it is ready.
        WorkspaceId id = null;
        WaitFor(() => Try(() => id = new WorkspaceId(hosts.GetWorkspaceHostAsync().Result)), "workspace host");
        Assert.Contains(id.ToString(), Hosts(server).Values);

        // The bridge opens its services without waiting.
        var signals = new Signals();
        WaitFor(() => Try(() => pool.RegisterAndGetWorkspaceService<ISignalReceiverRegistrationService>(lifetime, id, signals).RegisterSignalReceiver("test")), "bridge");
        var snapshot = Path.Combine(server.Folder, "workspace", "cumulative.dcvr");
        pool.RegisterAndGetWorkspaceService<IWorkspaceSnapshotManager>(lifetime, id, null).OpenOrCreateCumulativeSnapshotAsync(snapshot, NullProgressId.Instance).Wait();
        Assert.True(signals.Fired.WaitOne(10000), "no signal");
        Assert.Empty(pool.RegisterAndGetWorkspaceService<IProgressService>(lifetime, id, null).GetRunningOperations());
        // The server's own cumulative snapshot of the workspace.
        var serverSnapshots = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
          "JetBrains", "dotCover", "v1", "RemoteCoverageServerSnapshots", id.ToString());
        Assert.True(File.Exists(Path.Combine(serverSnapshots, "snapshot.utdcvr")));
        Directory.Delete(serverSnapshots, true);

        hosts.ReleaseWorkspaceHost(id.ToString());
        WaitFor(() => Hosts(server).Count == 3 && !Hosts(server).ContainsValue(id.ToString()), "a replacement");
        Stop(server);
      }
    }

    [Fact]
    public void HostThatDiesIsReplaced()
    {
      using (var server = new RunningServer())
      {
        WaitFor(() => ReadyHosts(server) == 3, "three ready hosts");
        Thread.Sleep(3000); // pooled by now, as a rule
        var dead = Hosts(server).First();
        Process.GetProcessById(dead.Key).Kill();
        // The server pings its pooled hosts every 20 s; one it was still pooling is a failed start.
        WaitFor(() => Hosts(server).Count == 3 && !Hosts(server).ContainsKey(dead.Key), "a replacement", 90);
        Stop(server);
      }
    }

    /// <summary>Stops the server; its hosts end with it.</summary>
    private static void Stop(RunningServer server)
    {
      var hosts = Hosts(server).Keys.ToList();
      Assert.Equal(0, server.Stop());
      WaitFor(() => hosts.All(host => Read($"/proc/{host}/cmdline") == ""), "end of the hosts", 10);
    }

    /// <summary>A ready host has published its pipe (see NamedPipes).</summary>
    private static int ReadyHosts(RunningServer server) => Hosts(server).Values.Count(id =>
      File.Exists(Path.Combine(Path.GetTempPath(), "JetBrains.Common.WCF.pipes", id)));

    /// <summary>The server's workspace host processes, by process id: their workspace ids.</summary>
    private static Dictionary<int, string> Hosts(RunningServer server)
    {
      var hosts = new Dictionary<int, string>();
      foreach (var pid in Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(name => name.All(char.IsDigit)))
      {
        var args = Read($"/proc/{pid}/cmdline").Split('\0');
        var parent = RunningServer.ParentOf(pid);
        if (args.Any(arg => arg.EndsWith("JetBrains.dotCover.WorkspaceHost.exe"))
            && Read($"/proc/{parent}/cmdline").Contains($"/PortNumber={server.Port}\0"))
          hosts[int.Parse(pid)] = args[args.Length - 2];
      }
      return hosts;
    }
  }
}
