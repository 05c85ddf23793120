/*
 * Registers the console runner's own components in a container. The shell level gets the embedded
 * workspace factory, filter providers, coverage controller factories and a process checker. The
 * workspace level gets trackers and an initializer. Both methods read components that must already
 * be registered, such as Lifetime, IThreading, IWorkspacesRegistry, the two filter providers and
 * IShellLocks.
 */
using JetBrains.Application.Threading;
using JetBrains.dotCover.ClientCore.Filtering.Model.Interface;
using JetBrains.dotCover.ClientCore.SimpleContainer;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Embedded;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.ConsoleRunner.Backend;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Filtering;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Workspace.ContainersFactory;
using JetBrains.dotCover.Workspace.SimpleContainer;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.ConsoleRunner.SimpleContainer
{
  internal static class ConsoleRunnerComponentsFactory
  {
    /// <summary>
    /// DotCoverHostFactory calls this last, after the shared, data-access, workspace and
    /// client-core shell components are in place.
    /// </summary>
    public static void AddShellComponents(IModifiableContainer container)
    {      
      var lifetime = container.GetComponent<Lifetime>();
      var threading = container.GetComponent<IThreading>();
      var workspacesRegistry = container.GetComponent<IWorkspacesRegistry>();

      // The same instance is registered and also passed to EmbeddedWorkspaceFactory, so workspaces
      // that factory creates get this project's workspace component set.
      var embeddedWorkspaceContainersFactory = new SimpleWorkspaceContainersFactory();
      container.AddComponent(embeddedWorkspaceContainersFactory);

      var embeddedWorkspaceProductContextProvider = new EmbeddedWorkspaceProductContextProvider();
      container.AddComponent(embeddedWorkspaceProductContextProvider);

      // Receives the container itself, together with the lifetime and threading read from it
      // above.
      container.AddComponent(new EmbeddedWorkspaceFactory(
        lifetime,
        container,
        embeddedWorkspaceProductContextProvider,
        embeddedWorkspaceContainersFactory,
        workspacesRegistry,
        threading));

      // Built from two providers that must already be in the container.
      container.AddComponent(new DefaultFiltersProvider(
        container.GetComponent<ISystemModuleFiltersProvider>(),
        container.GetComponent<IGeneratedCodeFiltersProvider>()));
      
      // mocking frameworks provides
      container.AddComponent(new NUnitFiltersProvider());
      container.AddComponent(new XUnitFiltersProvider());
      container.AddComponent(new MockingFrameworksFiltersProvider());
      container.AddComponent(new TestExtensionsFiltersProvider());

      // net core provider
      container.AddComponent(new DotNetCoreFiltersProvider());
      container.AddComponent(new DotNetCoreTestsFiltersProvider());

      // build utility provider
      container.AddComponent(new BuildFiltersProvider());

      // mono filters provider
      container.AddComponent(new MonoFiltersProvider());

      // standalone test coverage controllers
      container.AddComponent(new VsTestConsoleCoverageControllerFactory());
      container.AddComponent(new DotNetTestCoverageControllerFactory());

      // vstest.console process checker
      container.AddComponent(new VsTestConsoleProcessChecker());
    }

    /// <summary>
    /// SimpleWorkspaceContainersFactory calls this ahead of the workspace and client-core
    /// factories.
    /// </summary>
    public static void AddWorkspaceComponents(IModifiableContainer container)
    {
      var lifetime = container.GetComponent<Lifetime>();
      var shellLocks = container.GetComponent<IShellLocks>();

      // The health tracker and the RD extension initializer are tied to the Lifetime component of
      // this container.
      container.AddComponent(new EmbeddedWorkspaceHealthTracker(lifetime));
      container.AddComponent(new EmbeddedWorkspaceProgressTracker());
      container.AddComponent(new EmbeddedWorkspaceRdExtComponentsInitializer(lifetime, shellLocks));
    }
  }
}
