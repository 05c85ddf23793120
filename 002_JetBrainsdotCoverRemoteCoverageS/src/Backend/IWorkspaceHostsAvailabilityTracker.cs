/*
 * Starts tracking hosts and signals with the host that became unavailable; WorkspaceHostsService
 * shuts such hosts down.
 */
using JetBrains.DataFlow;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend
{
    internal interface IWorkspaceHostsAvailabilityTracker
    {
        void StartTracking(IWorkspaceHost workspaceHost);

        ISignal<IWorkspaceHost> WorkspaceHostIsUnavailable { get; }
    }
}
