/*
 * Creates the dotCover host used by the console runner. The simple host gets a container filled by
 * hand: a workspace containers factory, then the shell components from the shared, data access,
 * workspace and core factories. The shell-based host is instead built around the console runner
 * environment zone type.
 */
using JetBrains.Application.Hosting;
using JetBrains.DataFlow;
using JetBrains.dotCover.DataAccess.SimpleContainer;
using JetBrains.dotCover.Shared;
using JetBrains.dotCover.Shared.DotCoverHost;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Shared.SimpleContainer;
using JetBrains.dotCover.Workspace.SimpleContainer;
using JetBrains.dotCover.Core.SimpleContainer;

namespace JetBrains.dotCover.ConsoleRunner.Startup
{
  public static class DotCoverHostsFactory
  {
    public static IDotCoverHost CreateSimpleHost(Lifetime lifetime, IHostCommandLine commandLine)
    {
      var host = new SimpleHost(lifetime, commandLine);
      var modifiableContainer = host.GetModifiableContainer();
      // Registered before the shell components, so workspace containers created later can use the
      // runner's own factory.
      modifiableContainer.AddComponent(new SimpleWorkspaceContainersFactory());
      SharedComponentsFactory.AddShellComponents(modifiableContainer);
      DataAccessComponentsFactory.AddShellComponents(modifiableContainer);
      WorkspaceComponentsFactory.AddShellComponents(modifiableContainer);
      CoreComponentsFactory.AddShellComponents(modifiableContainer);
      return host;
    }

    public static IDotCoverHost CreateShellBasedHost(Lifetime lifetime, IHostCommandLine commandLine)
    {
      // The lifetime argument is not passed to this host.
      return new ShellBasedHost(typeof(IConsoleRunnerEntryPointEnvZone), commandLine);
    }
  }
}
