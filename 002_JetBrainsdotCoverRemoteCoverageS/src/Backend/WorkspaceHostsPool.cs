/*
 * Keeps a pool of pre-started workspace host processes ready to hand out. Start must be called
 * once on the dispatcher thread. It creates the pool, tracks unavailable hosts, and queues
 * WorkspaceHostsPoolSize background start attempts. GetWorkspaceHost waits until a host is pooled,
 * takes it out, and queues a replacement, so the pool refills after each use. A failed start
 * retries after a delay from the scheduler, and each next delay is derived from the previous one.
 * myWorkspaceHostsAccess guards the collection, and myWorkspaceHostIsReady signals waiters.
 */
using System;
using System.Linq;
using System.Threading;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Threading;
using JetBrains.dotCover.Core.Workspaces.Model.External;
using JetBrains.dotCover.Core.Workspaces.Model.Interface.External;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.ExternalWorkspace;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.DataFlow;
using JetBrains.Util;
using JetBrains.Util.Threading;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend
{
  [ShellComponent]
  internal class WorkspaceHostsPool : IWorkspaceHostsPool
  {
    [NotNull] private readonly IServerConfigurationProvider myServerConfigurationProvider;
    [NotNull] private readonly IWorkspaceHostsAvailabilityTracker myWorkspaceHostsAvailabilityTracker;
    [NotNull] private readonly IWorkspaceHostStartAttemptsScheduler myWorkspaceHostStartAttemptsScheduler;
    [NotNull] private readonly IWorkspaceHostProcessParameters myWorkspaceHostProcessParameters;
    [NotNull] private readonly IThreading myThreading;
    [NotNull] private readonly ILogger myLogger;
    [NotNull] private readonly object myWorkspaceHostsAccess = new object();
    /// <summary>
    /// Set whenever a host is added and reset when GetWorkspaceHost takes the last one. Removing an
    /// unavailable host does not reset it, so being set does not guarantee the pool is non-empty.
    /// </summary>
    [NotNull] private readonly ManualResetEvent myWorkspaceHostIsReady = new ManualResetEvent(initialState: false);
    /// <summary>
    /// Null until Start; Start uses it to refuse a second call.
    /// </summary>
    private SynchronizedLifetime mySynchronizedLifetime;
    /// <summary>
    /// Null until Start creates it, so start attempts and GetWorkspaceHost need Start to have run
    /// first.
    /// </summary>
    [CanBeNull] private ViewableCollection<IWorkspaceHost> myWorkspaceHostsPool;

    public WorkspaceHostsPool(
      [NotNull] IServerConfigurationProvider serverConfigurationProvider,
      [NotNull] IWorkspaceHostsAvailabilityTracker workspaceHostsAvailabilityTracker,
      [NotNull] IWorkspaceHostStartAttemptsScheduler workspaceHostStartAttemptsScheduler,
      [NotNull] IWorkspaceHostProcessParameters workspaceHostProcessParameters,
      [NotNull] IThreading threading,
      [NotNull] ILoggerProvider loggerProvider)
    {
      if (loggerProvider == null)
        throw new ArgumentNullException(nameof (loggerProvider));
      myLogger = loggerProvider.GetLogger(GetType());
      myServerConfigurationProvider = serverConfigurationProvider 
        ?? throw new ArgumentNullException(nameof (serverConfigurationProvider));
      myWorkspaceHostsAvailabilityTracker = workspaceHostsAvailabilityTracker 
        ?? throw new ArgumentNullException(nameof (workspaceHostsAvailabilityTracker));
      myWorkspaceHostStartAttemptsScheduler = workspaceHostStartAttemptsScheduler
        ?? throw new ArgumentNullException(nameof (workspaceHostStartAttemptsScheduler));
      myWorkspaceHostProcessParameters = workspaceHostProcessParameters
        ?? throw new ArgumentNullException(nameof (workspaceHostProcessParameters));
      myThreading = threading ?? throw new ArgumentNullException(nameof (threading));
    }

    /// <summary>
    /// A first attempt uses the scheduler's default delay as the wait before its retry.
    /// </summary>
    private void StartNewWorkspaceHost([NotNull] string startReason) =>
      DoStartNewWorkspaceHost(startReason, myWorkspaceHostStartAttemptsScheduler.GetTimeoutAfterFailedStart());

    /// <summary>
    /// Does nothing once the pool lifetime has ended. Each host's lifetime is nested in the pool's,
    /// so shutting down the server also ends every host.
    /// </summary>
    private void DoStartNewWorkspaceHost([NotNull] string startReason, int nextStartTimeout) =>
      mySynchronizedLifetime.ExecuteIfNotTerminated(() =>
      {
        myLogger.Info("Starting new workspace: {0}", startReason);
        var id = new WorkspaceId(Guid.NewGuid().ToString());
        var workspaceHostLifetimeDefinition = Lifetime.Define(mySynchronizedLifetime.Lifetime);
        try
        {
          WorkspaceHostProcessStarter.StartProcess(workspaceHostLifetimeDefinition.Lifetime,
            id, myWorkspaceHostProcessParameters,
            myServerConfigurationProvider.WorkspaceHostInitializationTimeout, out _);
          var workspaceHost = new WorkspaceHost(id, workspaceHostLifetimeDefinition);
          lock (myWorkspaceHostsAccess)
            myWorkspaceHostsPool.Add(workspaceHost);
          myWorkspaceHostsAvailabilityTracker.StartTracking(workspaceHost);
          myWorkspaceHostIsReady.Set();
        }
        catch (Exception ex)
        {
          // A timeout is expected often enough to be logged only as a warning; other failures are
          // logged with the exception.
          if (ex is WorkspaceHostTimeoutException workspaceHostTimeoutException)
            myLogger.Warn("Failed to start workspace host '{0}' within the given timeout ({1} ms)",
              id, workspaceHostTimeoutException.Timeout);
          else
            myLogger.LogExceptionSilently(ex);
          // Ends the host lifetime so anything StartProcess tied to it is released before the
          // retry.
          workspaceHostLifetimeDefinition.Terminate();
          // The retry is queued on the pool lifetime, so shutdown cancels it. If the scheduler
          // first returned 1000, the retry runs after 1000 ms and passes
          // GetTimeoutAfterFailedStart(1000) as its own next delay.
          myThreading.QueueAt(mySynchronizedLifetime.Lifetime, "StartNewWorkspaceHost", TimeSpan.FromMilliseconds(nextStartTimeout), () =>
            myThreading.ThreadManager.ExecuteTask(
              () => DoStartNewWorkspaceHost("failed to create new workspace",
                myWorkspaceHostStartAttemptsScheduler.GetTimeoutAfterFailedStart(nextStartTimeout)),
              ApartmentState.Unknown));
        }
      });

    public void Start([NotNull] Lifetime lifetime)
    {
      // Both the dispatcher assertion and the null check run before any state changes, so a
      // rejected call leaves the pool untouched.
      myThreading.Dispatcher.AssertAccess();

      if (mySynchronizedLifetime != null)
        throw new ApplicationException("WorkspaceHostsPool already started");

      mySynchronizedLifetime = new SynchronizedLifetime(lifetime, SynchronizedLifetime.TerminationThreadAffinity.AnyThread);
      lock (myWorkspaceHostsAccess)
      {
        myWorkspaceHostsPool = new ViewableCollection<IWorkspaceHost>(lifetime);
        // The handler runs for each host added, with a lifetime that ends when that host leaves
        // the collection. So a host has a signal receiver registered only while it sits idle in
        // the pool.
        myWorkspaceHostsPool.View(lifetime, 
          (poolingLifetime, host) =>
          {
            var signalReceiverRegistrationService =
              host.GetDuplexService<ISignalReceiverRegistrationService>(
                poolingLifetime, new PingSignalsTransmitter());
            var signalReceiverId = Guid.NewGuid().ToString();
            // Registration happens immediately, and deregistration runs when the host leaves the
            // pool. Errors during deregistration are caught by CatchSilent.
            poolingLifetime.AddBracket(
              () => signalReceiverRegistrationService.RegisterSignalReceiver(signalReceiverId),
              () => myLogger.CatchSilent(() => signalReceiverRegistrationService.DeregisterSignalReceiver(signalReceiverId)));
          });
      }

      // A host already taken by GetWorkspaceHost is no longer in the pool, so it is ignored here
      // and not replaced a second time.
      myWorkspaceHostsAvailabilityTracker.WorkspaceHostIsUnavailable.Advise(lifetime, unavailableHost =>
      {
        lock (myWorkspaceHostsAccess)
        {
          if (!myWorkspaceHostsPool.Contains(unavailableHost))
            return;
          
          myWorkspaceHostsPool.Remove(unavailableHost);
        }
        unavailableHost.LifetimeDefinition.Terminate();
        // The replacement starts on a background thread so the unavailability callback is not held
        // up by a process start.
        myThreading.ThreadManager.ExecuteTask(() => StartNewWorkspaceHost($"workspace '{unavailableHost.WorkspaceId}' is unavailable"), ApartmentState.Unknown);
      });

      // Each start runs as its own task, so one slow or failing start does not delay the others. A
      // size of 0 starts no hosts, and every GetWorkspaceHost call then times out.
      for (var i = 0; i < myServerConfigurationProvider.WorkspaceHostsPoolSize; i++)
        myThreading.ThreadManager.ExecuteTask(() => StartNewWorkspaceHost("initial pool filling"), ApartmentState.Unknown);
    }

    public IWorkspaceHost GetWorkspaceHost()
    {
      while (true)
      {
        // Waits up to WorkspaceHostWaitTimeout milliseconds for a pooled host, then throws
        // TimeoutException.
        if (!myWorkspaceHostIsReady.WaitOne(myServerConfigurationProvider.WorkspaceHostWaitTimeout))
        {
          throw new TimeoutException($"Failed to obtain a remote storage within the timeout ({myServerConfigurationProvider.WorkspaceHostWaitTimeout} ms)");
        }

        lock (myWorkspaceHostsAccess)
        {
          var pooledWorkspaceHost = myWorkspaceHostsPool.FirstOrDefault();
          // The event can be set while the pool is empty (see myWorkspaceHostIsReady), so the loop
          // waits and checks again.
          if (pooledWorkspaceHost == null)
            continue;
          
          myWorkspaceHostsPool.Remove(pooledWorkspaceHost);
          // Resetting when the pool empties makes later callers block until a start attempt adds a
          // new host.
          if (myWorkspaceHostsPool.Count == 0)
            myWorkspaceHostIsReady.Reset();

          // Each consumed host triggers one replacement start, which keeps the pool at its
          // configured size.
          myThreading.ThreadManager.ExecuteTask(() => StartNewWorkspaceHost($"workspace '{pooledWorkspaceHost.WorkspaceId}' was consumed"),
                                                ApartmentState.Unknown);

          return pooledWorkspaceHost;
        }
      }
    }

    /// <summary>
    /// Ignores every signal; GetDuplexService in Start requires a transmitter, and the pool uses
    /// the channel only to register a receiver.
    /// </summary>
    private class PingSignalsTransmitter : ISignalTransmitter
    {
      public void Fire(SignalId id)
      {
      }
    }
  }
}
