/*
 * Drives unit-test launches on a RunningServer through its client APIs. Launch registers a duplex
 * client "ut" and gets a workspace host through a ClientsPool. It then opens a cumulative snapshot
 * in that workspace and creates a launch controller "launch" whose filter set names Sample. Start
 * covers a task-runner process: it waits for the runner's agent packet, sends it a run packet
 * naming Sample.exe and its arguments, and waits for task-start. The tests check that output and
 * coverage reach the client and the workspace snapshot. They also check that AbortRun and
 * UnregisterClient end the matching runner processes, which are found by scanning /proc command
 * lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Common.WCF.Client;
using JetBrains.dotCover.Core.Workspaces.Model.External;
using JetBrains.dotCover.RemoteCoverageServer.Api;
using JetBrains.dotCover.RemoteCoverageServer.Api.Callbacks;
using JetBrains.dotCover.Snapshot;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.ExternalWorkspace;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.WorkspaceCore;
using JetBrains.Lifetimes;
using Xunit;
using static JetBrains.dotCover.Tests.Poll;

namespace JetBrains.dotCover.Tests
{
  /// <summary>Unit-test launches on the remote server: the task-runner stand-in covered, aborted, dropped with its client.</summary>
  public class UnitTestLaunchTests
  {
    private const string Runner = "JetBrains.ReSharper.TaskRunner.exe";

    /// <summary>
    /// Multiple concurrency without a synchronization context lets callbacks arrive on any thread
    /// at the same time, which is why each list below is only touched under a lock on itself.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    private sealed class Client : IUnitTestLaunchControllersServiceCallbackContract, IClientRegistrationServiceCallbackContract
    {
      private readonly List<string> myPackets = new List<string>();
      private readonly List<string> myOutput = new List<string>();

      public void CheckClientAvailability() { }
      /// <summary>
      /// Packets are stored with their run id as a "runId: " prefix, so HasPacket can match one
      /// run's packets by text.
      /// </summary>
      public void AcceptPacket(string runId, string packet) { lock (myPackets) myPackets.Add(runId + ": " + packet); }
      public void WriteToLaunchOutput(string launchId, string output, LaunchOutputSeverity severity) { lock (myOutput) myOutput.Add(output); }
      /// <summary>
      /// An empty map is returned, so no group names are mapped to elements for any run.
      /// </summary>
      public Dictionary<string, string[]> GetGroupNamesToElementIdsMap(string runId) => new Dictionary<string, string[]>();
      public bool HasPacket(string text) { lock (myPackets) return myPackets.Any(p => p.Contains(text)); }
      public bool HasOutput(string text) { lock (myOutput) return myOutput.Any(o => o.Contains(text)); }
    }

    /// <summary>A registered client with a workspace host, its cumulative snapshot and a launch controller.</summary>
    private sealed class Launch : IDisposable
    {
      public readonly RunningServer Server = new RunningServer();
      public readonly Client Client = new Client();
      public readonly IClientRegistrationService Registration;
      public readonly IUnitTestLaunchControllersService Launches;
      public readonly ITaskRunnersService Runners;
      public readonly string Snapshot;
      private readonly LifetimeDefinition myLifetime = new LifetimeDefinition();
      private readonly ClientsPool myPool;

      public Launch()
      {
        // "ut" is the client id that the launch controller and UnregisterClient later refer to.
        Registration = Server.DuplexClient<IClientRegistrationService>(Client);
        Registration.RegisterClient("ut");
        var pool = new ClientsPool(null, $"net.tcp://127.0.0.1:{Server.Port}", null, null);
        var hosts = (IWorkspaceHostsService) pool.RegisterAndGetService(myLifetime, typeof(IWorkspaceHostsService), "IWorkspaceHostsService", null);
        WorkspaceId id = null;
        // .Result wraps a failed call in AggregateException, which Try counts as not ready, so
        // this retries every 200 ms for up to 60 s until a host is handed out.
        WaitFor(() => Try(() => id = new WorkspaceId(hosts.GetWorkspaceHostAsync().Result)), "workspace host");
        Snapshot = Path.Combine(Server.Folder, "cumulative.dcvr");
        // The snapshot manager is reached through the workspace bridge, which may not answer at
        // first; .Wait() turns its failures into AggregateException, so the same retry applies.
        WaitFor(() => Try(() => pool.RegisterAndGetWorkspaceService<IWorkspaceSnapshotManager>(myLifetime, id, null)
          .OpenOrCreateCumulativeSnapshotAsync(Snapshot, NullProgressId.Instance).Wait()), "bridge");
        myPool = pool;
        Launches = LaunchesChannel();
        // The session and launch ids are fixed; Start, AbortRun and BeforeLaunchFinished all name
        // "launch".
        Launches.CreateUnitTestLaunchController("ut", "session", "launch", id.ToString(),
          new CoverageFilterSet(new[] { new CoverageFilter("Sample") }, null), new AttributeFilterSet(null));
        Runners = Server.Client<ITaskRunnersService>();
      }

      /// <summary>
      /// Each call registers another channel on the pool with Client as its callback object, so
      /// concurrent runs do not share one blocked channel.
      /// </summary>
      public IUnitTestLaunchControllersService LaunchesChannel() => (IUnitTestLaunchControllersService)
        myPool.RegisterAndGetService(myLifetime, typeof(IUnitTestLaunchControllersService), "IUnitTestLaunchControllersService", Client);

      /// <summary>Covers a run of the runner, which runs the sample with the arguments once it has connected.</summary>
      public Task Start(string runId, string arguments)
      {
        // The Mono client holds a channel until its call returns: the first run takes the channel that
        // created the launch (the server answers its callbacks there), later ones a channel each.
        var channel = runId == "run1" ? Launches : LaunchesChannel();
        // CoverTaskRunner does not return until its run ends, so it runs on a pool thread and the
        // returned task completes with the run.
        var run = Task.Run(() => channel.CoverTaskRunner("launch", runId, Runner).Wait());
        WaitFor(() => Client.HasPacket($"{runId}: <agent"), "agent packet of " + runId);
        // The runner only gets this packet after its agent packet shows it has connected; the
        // arguments go into the attribute as given, e.g. "3" or "wait".
        Runners.SendPacket(runId, $"<run program=\"{Path.Combine(Run.Bin, "Sample.exe")}\" arguments=\"{arguments}\" />");
        WaitFor(() => Client.HasPacket($"{runId}: <task-start"), "task start of " + runId);
        return run;
      }

      public void Dispose()
      {
        // The server is stopped first and its exit code kept, so the lifetime is terminated even
        // when the assertion below fails.
        var code = Server.Stop();
        myLifetime.Terminate();
        Assert.True(code == 0, Server.Output);
      }
    }

    [Fact]
    public void CoveredRunReachesTheClientAndTheWorkspace()
    {
      using (var launch = new Launch())
      {
        // With 3, Sample takes the positive branch and squares 3, giving the output line checked
        // next.
        Assert.True(launch.Start("run1", "3").Wait(60000), "run not finished");
        Assert.True(launch.Client.HasPacket("run1: <output text=\"Sample: positive, square 9\""));
        Assert.True(launch.Launches.BeforeLaunchFinished("launch").Wait(60000), "launch not finished");
        Assert.True(launch.Client.HasOutput("Profiler SnapshotDone event received"));
        // Both messages must appear before the snapshot file is read, so the workspace has
        // finished processing the run.
        WaitFor(() => launch.Client.HasOutput("Processing coverage snapshots") && launch.Client.HasOutput(" done"), "snapshot processing");
        // The sample's code, not the runner's, is in the workspace's cumulative snapshot.
        var snapshot = CoverageSnapshotFile.Load(launch.Snapshot);
        var module = snapshot.Modules.Single(m => m.Name == "Sample");
        // At least one Sample statement must have hits; the filter set named only Sample, so the
        // runner's own code is not expected there.
        Assert.Contains(module.Types.SelectMany(t => t.Methods).SelectMany(m => m.Statements), s => s.Hits > 0);
        launch.Registration.UnregisterClient("ut");
      }
    }

    [Fact]
    public void AbortAndUnregisterEndTheRunners()
    {
      using (var launch = new Launch())
      {
        // "wait" makes Sample block until its standard input closes, so both runners stay alive
        // until they are ended from outside.
        var aborted = launch.Start("run1", "wait");
        var running = launch.Start("run2", "wait");
        // Matching on "\0run" picks up both runners, because each run id starts a NUL-separated
        // argument in /proc cmdline.
        Assert.Equal(2, Runners("run").Count);
        launch.LaunchesChannel().AbortRun("launch", "run1");
        // Try passes unless the wait throws a wire failure, and a task faulted by the abort throws
        // AggregateException.
        Assert.True(Try(() => aborted.Wait(30000)), "aborted run not finished");
        WaitFor(() => Runners("run1").Count == 0, "end of the aborted runner", 10);
        Assert.Single(Runners("run2"));
        // A client that leaves takes its launches with it.
        launch.Registration.UnregisterClient("ut");
        // Unregistering the client must end its remaining runner within 10 s, with no AbortRun for
        // run2.
        WaitFor(() => Runners("run2").Count == 0, "end of the client's runner", 10);
        // The dropped client's call may fault or time out; Try discards that, since only the end
        // of the process is checked.
        Try(() => running.Wait(10000));
      }
    }

    /// <summary>Task-runner processes whose run id starts so.</summary>
    private static List<string> Runners(string runId) => Directory.GetDirectories("/proc").Select(Path.GetFileName)
      .Where(pid => pid.All(char.IsDigit) && Read($"/proc/{pid}/cmdline").Contains(Runner) && Read($"/proc/{pid}/cmdline").Contains("\0" + runId))
      .ToList();
  }
}
