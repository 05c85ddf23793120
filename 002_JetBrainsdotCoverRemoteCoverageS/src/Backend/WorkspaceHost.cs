/*
 * Provides clients to a workspace over local named pipes: GetService and GetDuplexService return a
 * client cached in a pool by contract type or register a new one, all under one lock. Clients
 * share an internal lifetime that is terminated under the same lock when the workspace lifetime
 * ends, so registration cannot interleave with termination; after that, requests for uncached
 * types throw.
 */
using System;
using System.ServiceModel;
using JetBrains.Application;
using JetBrains.Common.WCF.Client;
using JetBrains.DataFlow;
using JetBrains.dotCover.Core.Workspaces.Model.External;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.ExternalWorkspace;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend
{
  internal class WorkspaceHost : IWorkspaceHost
  {
    public WorkspaceId WorkspaceId { get; private set; }
    public LifetimeDefinition LifetimeDefinition { get; private set; }

    private readonly object myClientsAccess = new object();
    private readonly Lifetime myClientsLifetime;
    private readonly ClientsPool myClientsPool;

    public WorkspaceHost(WorkspaceId workspaceId, LifetimeDefinition lifetimeDefinition)
    {
      WorkspaceId = workspaceId;
      LifetimeDefinition = lifetimeDefinition;

      var logger = Logger.GetLogger(string.Format("Workspace#{0}", workspaceId));
      myClientsPool = new ClientsPool(
        logger,
        "net.pipe://localhost",
        null,
        new ThroughCommunicationExceptionsHandler());
      // A separate lifetime, ended from the workspace lifetime's action while holding the lock,
      // rather than the workspace lifetime used directly.
      var clientsLifetimeDefinition = Lifetime.Define(EternalLifetime.Instance);
      lifetimeDefinition.Lifetime.AddAction(() =>
        {
          lock (myClientsAccess)
            clientsLifetimeDefinition.Terminate();
        });
      myClientsLifetime = clientsLifetimeDefinition.Lifetime;
    }

    public TService GetDuplexService<TService>(Lifetime lifetime, object callbackService)
    {
      lock (myClientsAccess)
      {
        object service;
        // The cache is keyed by type only, so a later call with a different lifetime or callback
        // gets the first client.
        if (myClientsPool.TryGetService(typeof (TService), out service))
          return (TService) service;

        if (myClientsLifetime.IsTerminated)
          throw new ApplicationException("Workspace host lifetime is terminated");

        // The duplex client lives until either the workspace clients' lifetime or the caller's
        // lifetime ends, whichever comes first.
        var serviceLifetimeDefinition = Lifetime.Define(EternalLifetime.Instance);
        Lifetime.DefineIntersection(myClientsLifetime, lifetime).Lifetime.AddAction(
          () =>
            {
              lock (myClientsAccess)
                serviceLifetimeDefinition.Terminate();
            });

        return myClientsPool.RegisterAndGetWorkspaceService<TService>(serviceLifetimeDefinition.Lifetime, WorkspaceId, callbackService);
      }
    }

    public object GetService(Type contractType)
    {
      lock (myClientsAccess)
      {
        object service;
        if (myClientsPool.TryGetService(contractType, out service))
          return service;

        if (myClientsLifetime.IsTerminated)
          throw new ApplicationException("Workspace host lifetime is terminated");

        // A null callback service registers a plain, non-duplex client tied to the workspace
        // clients' lifetime.
        return myClientsPool.RegisterAndGetWorkspaceService(myClientsLifetime, contractType, WorkspaceId, null);
      }
    }
  }
}
