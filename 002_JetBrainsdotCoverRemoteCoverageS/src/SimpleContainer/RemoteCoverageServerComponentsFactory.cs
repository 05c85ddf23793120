/*
 * Builds the remote coverage server's shell components by hand and registers the ones that are
 * looked up through the container. It first takes platform services that must already be in the
 * container. It then creates the configuration provider, which the start scheduler, bridge
 * factory, hosts pool and file storage service all read. One TaskRunnerPacketsBridge instance is
 * shared by the agent packet handler, events listener, launch controllers service and task runners
 * service. Objects built only as constructor arguments are never added to the container.
 */
using JetBrains.Application.Hosting;
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.dotCover.Core.Filtering.Model.Interface;
using JetBrains.dotCover.Core.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.Core.Workspaces.Model.External;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;
using JetBrains.dotCover.RemoteCoverageServer.Backend;
using JetBrains.dotCover.RemoteCoverageServer.Backend.Services;
using JetBrains.dotCover.RemoteCoverageServer.Backend.UnitTesting;
using JetBrains.dotCover.RemoteCoverageServer.Backend.UnitTesting.TaskRunnerPacketHandlers;
using JetBrains.dotCover.RemoteCoverageServer.Config;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.dotCover.Workspace.Contract;

namespace JetBrains.dotCover.RemoteCoverageServer.SimpleContainer
{
  public static class RemoteCoverageServerComponentsFactory
  {
    public static void AddShellComponents(
      IModifiableContainer container)
    {
      // These lookups need the components to be registered before this method runs. The main
      // lifetime also bounds the unit test server and the services below.
      var mainLifetime = container.GetComponent<Lifetime>();
      var loggerProvider = container.GetComponent<ILoggerProvider>();
      var hostCommandLine = container.GetComponent<IHostCommandLine>();
      var threading = container.GetComponent<IThreading>();
      var shellLocks = container.GetComponent<IShellLocks>();
      var workspaceDescriptors = container.GetComponents<IServiceDescriptor>();
      var profilerLauncher = container.GetComponent<IProfilerLauncher>();
      var profilerConfigurationFactory = container.GetComponent<IConfigurationFactory>();
      var filtersProvider = container.GetComponent<IDefaultFiltersProvider>();
      var snapshotManager = container.GetComponent<ICoverageSnapshotManager>();

      var serverConfigurationProvider = new RemoteCoverageServerConfigurationProvider(hostCommandLine);
      // Added to the container as well as passed directly to the objects below.
      container.AddComponent(serverConfigurationProvider);

      var taskRunnerPacketsBridge = new TaskRunnerPacketsBridge();
      // Task runner traffic chain: handlers and bridge feed the events listener, the listener
      // feeds the channel protocol, and the unit test server serves that protocol.
      var taskRunnerRemoteAgentPacketHandler = new AgentPacketHandler(taskRunnerPacketsBridge);
      var taskRunnerRemoteCacheFolderPacketHandler = new CacheFolderPacketHandler();

      var taskRunnerPacketHandlers = new IRemoteTaskRunnerPacketHandler[]
        {
          taskRunnerRemoteAgentPacketHandler,
          taskRunnerRemoteCacheFolderPacketHandler,
        };
      var taskRunnerEventsListener = new TaskRunnerEventsListener(
        taskRunnerPacketsBridge,
        taskRunnerPacketHandlers, loggerProvider);
      var taskRunnerRemoteChannelProtocol = new TaskRunnerRemoteChannelProtocol(taskRunnerEventsListener);
      var unitTestServer = new UnitTestServer(mainLifetime, taskRunnerRemoteChannelProtocol, shellLocks, loggerProvider);

      var workspaceBridgeFactory = new WorkspaceBridgeFactory(serverConfigurationProvider, workspaceDescriptors, loggerProvider);
      // The same tracker instance goes to both the hosts pool and the workspace hosts service.
      var workspaceHostsAvailabilityTracker = new WorkspaceHostsAvailabilityTracker(mainLifetime, loggerProvider);
      var workspaceHostStartAttemptsScheduler = new WorkspaceHostStartAttemptsScheduler(serverConfigurationProvider);
      var workspaceHostProcessParameters = new DefaultWorkspaceHostProcessParameters(loggerProvider);
      var workspaceSnapshotsLocationProvider = new WorkspaceSnapshotsLocationProvider();
      var workspaceHostsPool = new WorkspaceHostsPool(
          serverConfigurationProvider,
          workspaceHostsAvailabilityTracker,
          workspaceHostStartAttemptsScheduler,
          workspaceHostProcessParameters,
          threading,
          loggerProvider);
      // The pool is registered. The scheduler and process parameters are reachable only through
      // it.
      container.AddComponent(workspaceHostsPool);

      container.AddComponent(new VersionService());

      var clientRegistrationService = new ClientRegistrationService(mainLifetime, loggerProvider);
      // Client registration is shared by the launch controllers and file storage services.
      container.AddComponent(clientRegistrationService);

      var workspaceHostsService = new WorkspaceHostsService(
          mainLifetime,
          workspaceHostsPool,
          workspaceHostsAvailabilityTracker,
          workspaceBridgeFactory,
          workspaceSnapshotsLocationProvider,
          threading,
          loggerProvider);
      container.AddComponent(workspaceHostsService);

      // Launch controllers get the shared bridge, client registration, hosts service and unit test
      // server. The unit test server is not registered on its own.
      container.AddComponent(new UnitTestLaunchControllersService(
          mainLifetime,
          profilerLauncher,
          taskRunnerPacketsBridge,
          clientRegistrationService,
          workspaceHostsService,
          profilerConfigurationFactory,
          unitTestServer,
          filtersProvider,
          snapshotManager,
          loggerProvider,
          threading));

      // The settings provider exists only as an argument to the file storage service.
      var fileStorageServiceSettingsProvider = new FileStorageServiceSettingsProvider(loggerProvider);
      container.AddComponent(new FileStorageService(
          mainLifetime,
          serverConfigurationProvider,
          fileStorageServiceSettingsProvider,
          clientRegistrationService,
          threading,
          loggerProvider));

      // Receives the same bridge instance as the listener and the launch controllers.
      container.AddComponent(new TaskRunnersService(taskRunnerPacketsBridge));
    }
  }
}
