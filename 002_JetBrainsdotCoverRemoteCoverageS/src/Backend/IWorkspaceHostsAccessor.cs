/*
 * Runs a caller's action against the host recorded for a given workspace id.
 */
using System;
using JetBrains.dotCover.Workspace;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend
{
    internal interface IWorkspaceHostsAccessor
    {
        void ExecuteWithWorkspaceHost(WorkspaceId workspaceId, Action<IWorkspaceHost> action);
    }
}
