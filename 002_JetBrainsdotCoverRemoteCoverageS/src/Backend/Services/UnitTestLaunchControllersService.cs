/*
 * Tracks active unit-test launches by launch id, each tied to the client that created it, a child
 * lifetime of the service lifetime, and a UnitTestLaunchController. Creating a launch captures the
 * caller's WCF callback channel and builds the controller. CoverTaskRunner, AbortRun and
 * BeforeLaunchFinished look up the launch under the lock and call its controller after the lock is
 * released. A launch ends in one of two ways: its BeforeLaunchFinished controller task completes,
 * or the clients tracker reports its owning client unavailable. Both paths remove the entry and
 * then terminate its lifetime definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading.Tasks;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.dotCover.Core.Filtering.Model.Interface;
using JetBrains.dotCover.Core.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.RemoteCoverageServer.Api;
using JetBrains.dotCover.RemoteCoverageServer.Api.Callbacks;
using JetBrains.dotCover.RemoteCoverageServer.Backend.UnitTesting;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.Util;
using JetBrains.Util.Logging;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend.Services
{
  [ShellComponent]
  internal class UnitTestLaunchControllersService : IUnitTestLaunchControllersService, ITaskRunnerPacketsReceivingService
  {
    private readonly Lifetime myLifetime;
    private readonly IProfilerLauncher myProfilerLauncher;
    private readonly ITaskRunnerPacketsBridge myTaskRunnerPacketsBridge;
    private readonly IWorkspaceHostsAccessor myWorkspaceHostsAccessor;
    private readonly IConfigurationFactory myConfigurationFactory;
    private readonly IDefaultFiltersProvider myDefaultFiltersProvider;
    private readonly ICoverageSnapshotManager myCoverageSnapshotManager;
    private readonly IThreading myThreading;
    [NotNull] private readonly ILogger myLogger;
    private readonly int myUnitTestServerPortNumber;
    /// <summary>
    /// Keyed by launch id and guarded by locking on the dictionary itself. It is touched by WCF
    /// calls, the client-unavailable handler and task continuations, possibly on different threads.
    /// </summary>
    private readonly IDictionary<string, UnitTestLaunchInfo> myLaunches = new Dictionary<string, UnitTestLaunchInfo>();

    public UnitTestLaunchControllersService([NotNull] Lifetime lifetime,
                                            [NotNull] IProfilerLauncher profilerLauncher,
                                            [NotNull] ITaskRunnerPacketsBridge taskRunnerPacketsBridge,
                                            [NotNull] IClientsAvailabilityTracker clientsAvailabilityTracker,
                                            [NotNull] IWorkspaceHostsAccessor workspaceHostsAccessor,
                                            [NotNull] IConfigurationFactory configurationFactory,
                                            [NotNull] UnitTestServer unitTestServer,
                                            [NotNull] IDefaultFiltersProvider defaultFiltersProvider,
                                            [NotNull] ICoverageSnapshotManager coverageSnapshotManager,
                                            [NotNull] ILoggerProvider loggerProvider,
                                            [NotNull] IThreading threading)
    {
      if (clientsAvailabilityTracker == null)
        throw new ArgumentNullException("clientsAvailabilityTracker");
      if (unitTestServer == null)
        throw new ArgumentNullException("unitTestServer");
      if (loggerProvider == null) throw new ArgumentNullException("loggerProvider");

      myLifetime = lifetime ?? throw new ArgumentNullException("lifetime");
      myProfilerLauncher = profilerLauncher;
      myTaskRunnerPacketsBridge = taskRunnerPacketsBridge ?? throw new ArgumentNullException("taskRunnerPacketsBridge");
      myWorkspaceHostsAccessor = workspaceHostsAccessor ?? throw new ArgumentNullException("workspaceHostsAccessor");
      myConfigurationFactory = configurationFactory ?? throw new ArgumentNullException("configurationFactory");
      myDefaultFiltersProvider = defaultFiltersProvider ?? throw new ArgumentNullException("defaultFiltersProvider");
      myCoverageSnapshotManager = coverageSnapshotManager ?? throw new ArgumentNullException("coverageSnapshotManager");
      myThreading = threading;
      myLogger = loggerProvider.GetLogger(GetType());
      // Read once here and handed to every controller this service creates.
      myUnitTestServerPortNumber = unitTestServer.PortNumber;

      // The subscription is bound to the service lifetime. For example, if client A owns launches
      // L1 and L2 and client B owns L3, A becoming unavailable removes and terminates L1 and L2
      // while L3 stays. The matching entries are collected and removed under the lock.
      clientsAvailabilityTracker.ClientIsUnavailable.Advise(lifetime, clientId =>
      {
        List<KeyValuePair<string, UnitTestLaunchInfo>> unitTestLaunchInfos;
        lock (myLaunches)
        {
          unitTestLaunchInfos = myLaunches.Where(pair => pair.Value.ClientId == clientId).ToList();

          if (unitTestLaunchInfos.IsEmpty())
            return;

          foreach (var pair in unitTestLaunchInfos)
            myLaunches.Remove(pair.Key);
        }

        // Terminating outside the lock keeps lifetime callbacks from running while myLaunches is
        // held.
        foreach (var pair in unitTestLaunchInfos)
          pair.Value.LifetimeDefinition.Terminate();
      });
    }

    public void CreateUnitTestLaunchController(string clientId, string sessionId, string launchId, string workspaceIdString, CoverageFilterSet coverageFilters, AttributeFilterSet attributeFilters)
    {
      // Taken from the current WCF operation, so this must run inside the client's service call.
      // Later callbacks for this launch go through this channel.
      var unitTestLaunchControllersServiceCallbackContract = OperationContext.Current.GetCallbackChannel<IUnitTestLaunchControllersServiceCallbackContract>();
      var workspaceId = new WorkspaceId(workspaceIdString);

      lock (myLaunches)
      {
        // A child of the service lifetime, so service shutdown also ends every launch controller's
        // lifetime.
        var lifetimeDefinition = Lifetime.Define(myLifetime);
        var controller = new UnitTestLaunchController(lifetimeDefinition.Lifetime,
                                                      sessionId,
                                                      launchId,
                                                      workspaceId,
                                                      coverageFilters,
                                                      attributeFilters,
                                                      myConfigurationFactory,
                                                      myDefaultFiltersProvider,
                                                      myProfilerLauncher,
                                                      myCoverageSnapshotManager,
                                                      myTaskRunnerPacketsBridge,
                                                      myWorkspaceHostsAccessor,
                                                      myUnitTestServerPortNumber,
                                                      unitTestLaunchControllersServiceCallbackContract, 
                                                      myThreading);
        // An existing entry with the same launch id is replaced rather than rejected.
        myLaunches[launchId] = new UnitTestLaunchInfo(clientId, lifetimeDefinition, controller);
      }
      myLogger.Trace("Starting launch '{0}' for client '{1}' using workspace '{2}'...", launchId, clientId, workspaceId);
    }

    public Task CoverTaskRunner(string launchId, string runId, string runnerName)
    {
      UnitTestLaunchInfo launch;
      lock (myLaunches)
      {
        // An unknown launch yields an already-faulted task instead of a synchronous throw, so the
        // caller sees the error when awaiting. Missing serves only as the type argument.
        if (!myLaunches.TryGetValue(launchId, out launch))
        {
          var taskCompletionSource = new TaskCompletionSource<Missing>();
          taskCompletionSource.SetException(new ApplicationException(string.Format("Launch '{0}' not found", launchId)));
          return taskCompletionSource.Task;
        }
      }

      var task = launch.Controller.CoverTaskRunner(runId, runnerName);
      // The continuation only logs on fault. The original controller task is returned, so the
      // caller still observes the exception itself.
      task.ContinueWith(t => myLogger.LogAggregatedException(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
      return task;
    }

    public void AbortRun(string launchId, string runId)
    {
      UnitTestLaunchInfo launch;
      lock (myLaunches)
      {
        // An unknown or already-removed launch is ignored without error.
        if (!myLaunches.TryGetValue(launchId, out launch))
          return;
      }

      launch.Controller.AbortRun(runId);
    }

    public Task BeforeLaunchFinished(string launchId)
    {
      UnitTestLaunchInfo launch;

      lock (myLaunches)
      {
        // Yields null when the id is absent, which the check below turns into a faulted task.
        launch = myLaunches.GetValueSafe(launchId);
      }

      if (launch == null)
      {
        var taskCompletionSource = new TaskCompletionSource<Missing>();
        taskCompletionSource.SetException(new ApplicationException(string.Format("Launch '{0}' not found", launchId)));
        return taskCompletionSource.Task;
      }

      myLogger.Trace("Launch '{0}' finished", launchId);

      var controllerTask = launch.Controller.OnBeforeLaunchFinished();
      // No continuation options are given, so cleanup runs after success, fault or cancellation
      // alike. The caller receives controllerTask rather than this continuation, so it may see
      // completion before the entry is removed and the lifetime terminated.
      controllerTask.ContinueWith(t =>
      {
        if (controllerTask.Exception != null)
          myLogger.LogAggregatedException(controllerTask.Exception);
        lock (myLaunches)
        {
          myLaunches.Remove(launchId);
        }
        // Terminated after the lock is released, as in the client-unavailable handler.
        launch.LifetimeDefinition.Terminate();
      });
      return controllerTask;
    }

    /// <summary>
    /// Immutable per-launch record tying the owning client id to the lifetime definition and the
    /// controller it ends.
    /// </summary>
    private class UnitTestLaunchInfo
    {
      public string ClientId { get; }
      public LifetimeDefinition LifetimeDefinition { get; }
      public UnitTestLaunchController Controller { get; }

      public UnitTestLaunchInfo(string clientId, LifetimeDefinition lifetimeDefinition, UnitTestLaunchController controller)
      {
        ClientId = clientId;
        LifetimeDefinition = lifetimeDefinition;
        Controller = controller;
      }
    }
  }
}
