/*
 * Hands out workspace hosts from a pool and keeps a map from workspace id to each handed-out host
 * until the host is released or reported unavailable. GetWorkspaceHostAsync takes a host on the
 * threading scheduler, builds its bridge, records it, and starts opening a cumulative snapshot in
 * that workspace's snapshot directory. ReleaseWorkspaceHost and the availability tracker's signal
 * both go through ShutdownWorkspaceHost, which removes the map entry under the lock and then
 * terminates the host's lifetime on the scheduler. ExecuteWithWorkspaceHost lets other components
 * run actions against a recorded host while its lifetime is alive.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Threading;
using JetBrains.dotCover.RemoteCoverageServer.Api;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.WorkspaceCore;
using JetBrains.DataFlow;
using JetBrains.Util;
using JetBrains.Util.Threading;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend.Services
{
    [ShellComponent]
    internal class WorkspaceHostsService : IWorkspaceHostsService, IWorkspaceHostsAccessor
    {
        /// <summary>
        /// Joined onto each workspace's snapshot directory; every host uses this same file name, so
        /// workspaces are kept apart only by GetSnapshotDirectory.
        /// </summary>
        private const string CumulativeSnapshotName = "snapshot.utdcvr";

        private readonly ILogger myLogger;

        private readonly IWorkspaceHostsPool myWorkspaceHostsPool;
        private readonly IWorkspaceBridgeFactory myWorkspaceBridgeFactory;
        private readonly IWorkspaceSnapshotsLocationProvider myWorkspaceSnapshotsLocationProvider;
        private readonly IThreading myThreading;

        /// <summary>
        /// Guards myWorkspaceHosts: every read and write of the map happens inside a lock on this
        /// object, while termination and caller actions run outside it.
        /// </summary>
        private readonly object myWorkspaceHostsAccess = new object();
        private readonly IDictionary<WorkspaceId, IWorkspaceHost> myWorkspaceHosts = new Dictionary<WorkspaceId, IWorkspaceHost>();

        public WorkspaceHostsService([NotNull] Lifetime lifetime, [NotNull] IWorkspaceHostsPool workspaceHostsPool,
            [NotNull] IWorkspaceHostsAvailabilityTracker workspaceHostsAvailabilityTracker,
            [NotNull] IWorkspaceBridgeFactory workspaceBridgeFactory, [NotNull] IWorkspaceSnapshotsLocationProvider workspaceSnapshotsLocationProvider,
            [NotNull] IThreading threading, [NotNull] ILoggerProvider loggerProvider)
        {
            if (lifetime == null)
                throw new ArgumentNullException(nameof(lifetime));
            if (workspaceHostsAvailabilityTracker == null)
                throw new ArgumentNullException(nameof(workspaceHostsAvailabilityTracker));
            if (loggerProvider == null)
                throw new ArgumentNullException(nameof(loggerProvider));

            myWorkspaceHostsPool = workspaceHostsPool ?? throw new ArgumentNullException(nameof(workspaceHostsPool));
            myWorkspaceBridgeFactory = workspaceBridgeFactory ?? throw new ArgumentNullException(nameof(workspaceBridgeFactory));
            myWorkspaceSnapshotsLocationProvider = workspaceSnapshotsLocationProvider ?? throw new ArgumentNullException(nameof(workspaceSnapshotsLocationProvider));
            myThreading = threading ?? throw new ArgumentNullException(nameof(threading));

            myLogger = loggerProvider.GetLogger(GetType());
            // Subscribed for the service's lifetime; an unavailable host is shut down exactly like
            // a released one, and a host that is not in the map is ignored.
            workspaceHostsAvailabilityTracker.WorkspaceHostIsUnavailable.Advise(lifetime, unavailableHost => ShutdownWorkspaceHost(unavailableHost.WorkspaceId));
        }

        /// <summary>
        /// Runs on myThreading's scheduler rather than the caller's thread and returns the
        /// workspace id as a string, the form ReleaseWorkspaceHost expects back.
        /// </summary>
        public Task<string> GetWorkspaceHostAsync()
        {
            return myThreading.Tasks.Factory.StartNew(() =>
            {
                myLogger.Trace("Obtaining workspace host...");

                var workspaceHost = myWorkspaceHostsPool.GetWorkspaceHost();
                try
                {
                    // The bridge is created before the host is recorded, so if this call throws,
                    // no map entry exists and the catch block only terminates the host.
                    myWorkspaceBridgeFactory.CreateWorkspaceBridge(workspaceHost);

                    lock (myWorkspaceHostsAccess)
                        myWorkspaceHosts[workspaceHost.WorkspaceId] = workspaceHost;

                    var snapshotManager = workspaceHost.GetService<IWorkspaceSnapshotManager>();
                    var cumulativeSnapshotPath = myWorkspaceSnapshotsLocationProvider.GetSnapshotDirectory(workspaceHost.WorkspaceId) / CumulativeSnapshotName;

                    snapshotManager.SetSnapshotPersistenceMode(SnapshotPersistenceMode.OnRequest);
                    // The snapshot task is not awaited: the id is returned while opening may still
                    // be running, and its failures are only logged by the continuation below.
                    var task = snapshotManager.OpenOrCreateCumulativeSnapshotAsync(cumulativeSnapshotPath.FullPath, NullProgressId.Instance);

                    task.ContinueWith(t => myLogger.LogAggregatedException(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                }
                catch (Exception)
                {
                    // Any failure after the host was taken from the pool terminates the host's
                    // lifetime, then rethrows so the returned task faults.
                    workspaceHost.LifetimeDefinition.Terminate();
                    throw;
                }

                myLogger.Trace("Workspace host '{0}' obtained", workspaceHost.WorkspaceId);
                return workspaceHost.WorkspaceId.ToString();
            }, CancellationToken.None, TaskCreationOptions.None, myThreading.Tasks.Scheduler);
        }

        public void ReleaseWorkspaceHost(string workspaceId)
        {
            // An id that is not in the map, because it is unknown or was already released, is
            // silently ignored.
            ShutdownWorkspaceHost(new WorkspaceId(workspaceId));
        }

        private void ShutdownWorkspaceHost(WorkspaceId workspaceId)
        {
            IWorkspaceHost workspaceHost;
            lock (myWorkspaceHostsAccess)
            {
                // Lookup and removal share one lock, so when a release and an unavailability
                // signal race, only one caller gets the host and terminates it.
                if (!myWorkspaceHosts.TryGetValue(workspaceId, out workspaceHost))
                    return;

                myWorkspaceHosts.Remove(workspaceId);
            }

            // Termination is queued on the scheduler outside the lock and not awaited, so this
            // method returns before the host is torn down.
            myThreading.Tasks.Factory.StartNew(workspaceHost.LifetimeDefinition.Terminate, CancellationToken.None, TaskCreationOptions.None, myThreading.Tasks.Scheduler);
        }

        /// <summary>
        /// Does nothing when the id is not recorded; exceptions thrown by the action are logged
        /// through CatchSilent instead of reaching the caller.
        /// </summary>
        public void ExecuteWithWorkspaceHost(WorkspaceId workspaceId, Action<IWorkspaceHost> action)
        {
            IWorkspaceHost workspaceHost;
            SynchronizedLifetime lifetime;
            lock (myWorkspaceHostsAccess)
            {
                if (!myWorkspaceHosts.TryGetValue(workspaceId, out workspaceHost))
                    return;

                // The host's lifetime is captured while the entry is still in the map, so the
                // action below runs only if that lifetime has not been terminated, even if the
                // host is removed after the lock is released.
                lifetime = new SynchronizedLifetime(workspaceHost.LifetimeDefinition.Lifetime);
            }

            lifetime.ExecuteIfNotTerminated(() => myLogger.CatchSilent(() => action(workspaceHost)));
        }
    }
}
