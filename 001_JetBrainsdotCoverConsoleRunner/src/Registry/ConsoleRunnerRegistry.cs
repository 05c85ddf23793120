/*
 * Creates the host the runner uses: either a simple host whose container is filled here, or a
 * shell-based host keyed on the console runner entry point zone.
 */
using JetBrains.DataFlow;
using JetBrains.Application.Hosting;
using JetBrains.dotCover.Core.Registry;
using JetBrains.dotCover.DataAccess.Registry;
using JetBrains.dotCover.Workspace.Impl.Registry;
using JetBrains.Application.Environment.Helpers;
using JetBrains.dotCover.Resources.Registry;

namespace JetBrains.dotCover.ConsoleRunner.Registry
{
  internal static class ConsoleRunnerRegistry
  {
    public static IDotCoverHost CreateSimpleHost(Lifetime lifetime, IHostCommandLine commandLine)
    {
      var host = new SimpleHost(lifetime, commandLine);
      var container = host.GetModifiableContainer();
      // The container factory is added first. Shell components are then added from the resources,
      // data access, workspace and core registries, in that order.
      container.AddComponent(new ConsoleRunnerContainerFactory());

      ResourcesRegistry.AddShellComponents(container);

      DataAccessRegistry.AddShellComponents(container);
      WorkspaceRegistry.AddShellComponents(container);
      CoreRegistry.AddShellComponents(container);

      return host;
    }

    public static IDotCoverHost CreateShellBasedHost(Lifetime lifetime, IHostCommandLine commandLine)
    {
      // The host is built from the entry point zone type and the command line.
      return new ShellBasedHost(typeof (IConsoleRunnerEntryPointZone), commandLine);
    }
  }
}
