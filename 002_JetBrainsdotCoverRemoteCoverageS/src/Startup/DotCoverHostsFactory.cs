/*
 * Builds the host the server runs in. CreateSimpleHost creates a lightweight host and fills its
 * modifiable container with the workspace containers factory and the shell components of each
 * layer. CreateShellBasedHost instead creates a shell-based host for the entry-point zone. The
 * Windows service uses the simple host.
 */
using JetBrains.Application.Hosting;
using JetBrains.DataFlow;
using JetBrains.dotCover.DataAccess.SimpleContainer;
using JetBrains.dotCover.RemoteCoverageServer.SimpleContainer;
using JetBrains.dotCover.Core.SimpleContainer;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Shared.SimpleContainer;
using JetBrains.dotCover.Shared.DotCoverHost;
using JetBrains.dotCover.Workspace.ContainersFactory;
using JetBrains.dotCover.Workspace.SimpleContainer;

namespace JetBrains.dotCover.RemoteCoverageServer.Startup
{
  internal static class DotCoverHostsFactory
  {
    public static IDotCoverHost CreateSimpleHost(Lifetime lifetime, IHostCommandLine commandLine)
    {
      var host = new SimpleHost(lifetime, commandLine);
      var container = host.GetModifiableContainer();

      container.AddComponent(new SimpleWorkspaceContainersFactory());
      // Shell components are added layer by layer: shared, data access, workspace, core, and then
      // the server's own.
      SharedComponentsFactory.AddShellComponents(container);
      DataAccessComponentsFactory.AddShellComponents(container);
      WorkspaceComponentsFactory.AddShellComponents(container);
      CoreComponentsFactory.AddShellComponents(container);
      RemoteCoverageServerComponentsFactory.AddShellComponents(container);

      return host;
    }

    public static IDotCoverHost CreateShellBasedHost(Lifetime lifetime, IHostCommandLine commandLine)
    {
      return new ShellBasedHost(typeof (IRemoteCoverageServerEntryPointEnvZone), commandLine);
    }
  }
}
