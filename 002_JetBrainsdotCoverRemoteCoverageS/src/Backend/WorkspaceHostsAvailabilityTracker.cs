/*
 * Detects workspace hosts that stop responding. A background thread wakes every 20 seconds,
 * snapshots the tracked hosts and calls CheckAvailability on each outside the lock. A host whose
 * call throws is removed and fired on WorkspaceHostIsUnavailable, at most once, because removal is
 * checked under the lock. Hosts are added by StartTracking and dropped when their own lifetime
 * ends. When the tracker's lifetime ends, the stop event is set and termination waits until the
 * thread has exited.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.Util;
using JetBrains.dotCover.RemoteCoverageServer.Config;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.ExternalWorkspace;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend
{
  [ShellComponent]
  internal class WorkspaceHostsAvailabilityTracker : IWorkspaceHostsAvailabilityTracker
  {
    /// <summary>
    /// Milliseconds; used as the WaitOne timeout between passes, so the first pass runs 20 seconds
    /// after construction.
    /// </summary>
    private const int PingWorkspaceHostsInterval = 20 * 1000; // 20 sec

    private readonly ILogger myLogger;
    private readonly ISignal<IWorkspaceHost> myWorkspaceHostIsUnavailable;
    private readonly object myWorkspaceHostsAccess = new object();
    private readonly List<IWorkspaceHost> myWorkspaceHosts = new List<IWorkspaceHost>();
    /// <summary>
    /// Stop request and stop acknowledgement, which together let lifetime termination wait for the
    /// ping thread.
    /// </summary>
    private readonly ManualResetEvent myStopPingRoutineEvent = new ManualResetEvent(false);
    private readonly ManualResetEvent myPingRoutineStoppedEvent = new ManualResetEvent(false);

    public WorkspaceHostsAvailabilityTracker([NotNull] Lifetime lifetime, [NotNull] ILoggerProvider loggerProvider)
    {
      if (lifetime == null)
        throw new ArgumentNullException("lifetime");
      if (loggerProvider == null)
        throw new ArgumentNullException("loggerProvider");

      myLogger = loggerProvider.GetLogger(GetType());

      myWorkspaceHostIsUnavailable = new Signal<IWorkspaceHost>(lifetime, "WorkspaceHostsAvailabilityTracker.WorkspaceHostIsUnavailable");
      lifetime.AddAction(() =>
        {
          myStopPingRoutineEvent.Set();
          // Blocks termination until the routine returns, which can include waiting out a ping
          // already in progress.
          myPingRoutineStoppedEvent.WaitOne();
        });

      // A background thread, so it does not keep the process alive.
      var pingThread = new Thread(PingWorkspaceHostsRoutine) {IsBackground = true};
      pingThread.Start();
    }

    public void StartTracking(IWorkspaceHost workspaceHost)
    {
      lock (myWorkspaceHostsAccess)
        myWorkspaceHosts.Add(workspaceHost);
      
      // A host whose lifetime ends is dropped without being signalled as unavailable.
      workspaceHost.LifetimeDefinition.Lifetime.AddAction(() =>
        {
          lock (myWorkspaceHostsAccess)
            myWorkspaceHosts.Remove(workspaceHost);
        });
    }

    public ISignal<IWorkspaceHost> WorkspaceHostIsUnavailable
    {
      get { return myWorkspaceHostIsUnavailable; }
    }

    private void PingWorkspaceHostsRoutine()
    {
      try
      {
        while (true)
        {
          // True means stop was requested; false means the 20-second wait timed out, and a pass
          // runs.
          if (myStopPingRoutineEvent.WaitOne(PingWorkspaceHostsInterval))
            return;

          IEnumerable<IWorkspaceHost> workspaceHosts;
          lock (myWorkspaceHostsAccess)
            workspaceHosts = new List<IWorkspaceHost>(myWorkspaceHosts);

          foreach (var workspaceHost in workspaceHosts)
          {
            Thread.Sleep(0);
            try
            {
              myLogger.Trace("Ping workspace host '{0}'", workspaceHost.WorkspaceId);
              workspaceHost.GetService<IAvailabilityCheckService>().CheckAvailability();
            }
            catch (Exception ex)
            {
              lock (myWorkspaceHostsAccess)
              {
                // Skips hosts already removed during the pass, so a host is never signalled after
                // its lifetime ended or twice.
                if (!myWorkspaceHosts.Contains(workspaceHost))
                  continue;
                myWorkspaceHosts.Remove(workspaceHost);
              }
              myLogger.LogExceptionSilently(ex);
              myWorkspaceHostIsUnavailable.Fire(workspaceHost);
            }
          }
        }
      }
      finally
      {
        // Set on every exit path, so the waiting lifetime action is released.
        myPingRoutineStoppedEvent.Set();
      }
    }
  }
}
