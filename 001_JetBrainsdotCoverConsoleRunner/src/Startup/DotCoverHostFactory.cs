/*
 * Creates a host bound to the given lifetime and fills its container with each module's shell
 * components. The order is shared, data access, workspace, client core, then the console runner,
 * whose factory reads components the earlier ones added.
 */
using JetBrains.dotCover.ClientCore.SimpleContainer;
using JetBrains.dotCover.ConsoleRunner.SimpleContainer;
using JetBrains.dotCover.DataAccess.SimpleContainer;
using JetBrains.dotCover.Shared.DotCoverHost;
using JetBrains.dotCover.Shared.SimpleContainer;
using JetBrains.dotCover.Workspace.SimpleContainer;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.ConsoleRunner.Startup
{
  public static class DotCoverHostFactory
  {
    public static IDotCoverHost CreateSimpleHost(Lifetime lifetime)
    {
      var simpleHost = new SimpleHost(lifetime);

      var container = simpleHost.GetModifiableContainer();
      SharedComponentsFactory.AddShellComponents(container);
      DataAccessComponentsFactory.AddShellComponents(container);
      WorkspaceComponentsFactory.AddShellComponents(container);
      ClientCoreComponentsFactory.AddShellComponents(container);
      ConsoleRunnerComponentsFactory.AddShellComponents(container);

      return simpleHost;
    }
  }
}
