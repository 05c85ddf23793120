/*
 * Builds the remote coverage server's shell. AddShellComponents reads the services it needs from
 * the container and builds the unit-test packet path and the workspace host pool by hand. It then
 * registers the resulting services back into the same container. CreateSimpleHost fills a
 * SimpleHost container by running the resource, data access, workspace and core registries before
 * this one. CreateShellBasedHost instead hands startup to a ShellBasedHost keyed on the
 * entry-point zone type, with no mixins.
 */
using System.Collections.Generic;
using JetBrains.Application.Environment.HostParameters;
using JetBrains.Application.Hosting;
using JetBrains.Application.Platform;
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.dotCover.Core.Filtering.Model.Interface;
using JetBrains.dotCover.Core.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.Core.Registry;
using JetBrains.dotCover.DataAccess.Registry;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;
using JetBrains.dotCover.RemoteCoverageServer.Backend;
using JetBrains.dotCover.RemoteCoverageServer.Backend.Services;
using JetBrains.dotCover.RemoteCoverageServer.Backend.UnitTesting;
using JetBrains.dotCover.RemoteCoverageServer.Backend.UnitTesting.TaskRunnerPacketHandlers;
using JetBrains.dotCover.RemoteCoverageServer.Config;
using JetBrains.dotCover.Resources;
using JetBrains.dotCover.Resources.Registry;
using JetBrains.dotCover.Workspace.Contract;
using JetBrains.dotCover.Workspace.Impl.Registry;
using IServiceProvider = JetBrains.dotCover.Resources.IServiceProvider;

namespace JetBrains.dotCover.RemoteCoverageServer.Registry
{
  public static class RemoteCoverageServerRegistry
  {
    public static void AddShellComponents(IModifiableContainer container)
    {
      // Every dependency is fetched up front, so each must already be in the container when this
      // runs.
      Lifetime lifetime = container.GetComponent<Lifetime>();
      ILoggerProvider loggerProvider = container.GetComponent<ILoggerProvider>();
      IHostCommandLine commandLine = container.GetComponent<IHostCommandLine>();
      IThreading threading = container.GetComponent<IThreading>();
      IShellLocks locks = container.GetComponent<IShellLocks>();
      IReadOnlyCollection<IServiceDescriptor> serviceDescriptors = container.GetComponents<IServiceDescriptor>();
      IProfilerLauncher launcher = container.GetComponent<IProfilerLauncher>();
      IConfigurationFactory configFactory = container.GetComponent<IConfigurationFactory>();
      IDefaultFiltersProvider defaultFiltersProvider = container.GetComponent<IDefaultFiltersProvider>();
      ICoverageSnapshotManager snapshotManager = container.GetComponent<ICoverageSnapshotManager>();

      // The configuration provider is built from the command line. It is shared with the bridge
      // factory, start-attempt scheduler, host pool and file storage service, and is also
      // registered for other components.
      var configProvider = new RemoteCoverageServerConfigurationProvider(commandLine);
      
      container.AddComponent(configProvider);

      // This single bridge instance goes to the agent handler, the events listener, the launch
      // controllers service and the task runners service, so all four hold the same object.
      var bridge = new TaskRunnerPacketsBridge();
      var agentPacketHandler = new AgentPacketHandler(bridge);
      var cacheFolderHandler = new CacheFolderPacketHandler();
      // The listener dispatches to the agent and cache-folder handlers. The channel protocol wraps
      // the listener, and UnitTestServer wraps the protocol, so they must be built in this order.
      var eventsListener =
        new TaskRunnerEventsListener(
          bridge, 
          new IRemoteTaskRunnerPacketHandler[] { agentPacketHandler, cacheFolderHandler },
          loggerProvider);
      var channelProtocol = new TaskRunnerRemoteChannelProtocol(eventsListener);
      var unitTestServer = new UnitTestServer(lifetime, channelProtocol, locks, loggerProvider);

      // The availability tracker is shared by the pool and WorkspaceHostsService, so both work
      // from one tracker instance.
      var bridgeFactory = new WorkspaceBridgeFactory(configProvider, serviceDescriptors, loggerProvider);
      var availabilityTracker = new WorkspaceHostsAvailabilityTracker(lifetime, loggerProvider);
      var scheduler = new WorkspaceHostStartAttemptsScheduler(configProvider);
      var locationProvider = new WorkspaceSnapshotsLocationProvider();
      var pool = new WorkspaceHostsPool(configProvider, availabilityTracker, scheduler, threading, loggerProvider);
      
      // Of the objects built above, only the configuration provider and the pool are registered.
      // The rest are reachable only through the services that hold them.
      container.AddComponent(pool);
      
      container.AddComponent(new VersionService());
      // The client registration service is kept in a local because the launch controllers and file
      // storage services take it as a dependency.
      var clientService = new ClientRegistrationService(lifetime, loggerProvider);
      container.AddComponent(clientService);
      var workspaceService = new WorkspaceHostsService(
        lifetime, pool, availabilityTracker, bridgeFactory, locationProvider, threading, loggerProvider);
      container.AddComponent(workspaceService);
      // The launch controllers service joins the profiler launcher, the packet bridge, the client
      // and workspace services, the configuration factory, the unit test server, the default
      // filters and the snapshot manager.
      container.AddComponent(
        new UnitTestLaunchControllersService(
          lifetime,
          launcher,
          bridge,
          clientService,
          workspaceService,
          configFactory,
          unitTestServer,
          defaultFiltersProvider,
          snapshotManager,
          loggerProvider,
          threading));
      container.AddComponent(
        new FileStorageService(
          lifetime, 
          configProvider, 
          new FileStorageServiceSettingsProvider(loggerProvider),
          clientService, 
          threading, 
          loggerProvider));
      container.AddComponent(new TaskRunnersService(bridge));
    }
    
    /// <summary>
    /// Order matters here because AddShellComponents only reads the components it needs. Every
    /// component it fetches must already be added by the registries called before it.
    /// </summary>
    public static IDotCoverHost CreateSimpleHost(Lifetime lifetime, IHostCommandLine commandLine)
    {
      var host = new SimpleHost(lifetime, commandLine);
      var containerToConfigure = host.GetModifiableContainer();
      // Registers the factory whose four hooks fill the host and client workspace and snapshot
      // containers.
      containerToConfigure.AddComponent(new RemoteCoverageServerContainerFactory());
      ResourcesRegistry.AddShellComponents(containerToConfigure);
      DataAccessRegistry.AddShellComponents(containerToConfigure);
      WorkspaceRegistry.AddShellComponents(containerToConfigure);
      CoreRegistry.AddShellComponents(containerToConfigure);
      RemoteCoverageServerRegistry.AddShellComponents(containerToConfigure);
      return host;
    }
    
    public static IDotCoverHost CreateShellBasedHost(Lifetime lifetime, IHostCommandLine commandLine)
    {
      // Unlike CreateSimpleHost, nothing is registered here. The host gets only the entry-point
      // zone type, the command line and an empty mixin array.
      return new ShellBasedHost(typeof(IRemoteCoverageServerEntryPointZone), commandLine, new IJetHostMixin[0]);
    }
  }
}
