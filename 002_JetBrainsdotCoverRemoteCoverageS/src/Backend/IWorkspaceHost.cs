/*
 * Describes a workspace host: its id, a lifetime definition that WorkspaceHostsService terminates
 * to shut the host down, and service lookups.
 */
using System;
using JetBrains.DataFlow;
using JetBrains.dotCover.Workspace;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend
{
    internal interface IWorkspaceHost
    {
        WorkspaceId WorkspaceId { get; }

        LifetimeDefinition LifetimeDefinition { get; }

        object GetService(Type contractType);

        TService GetDuplexService<TService>(Lifetime lifetime, object callbackService);
    }
}
