/*
 * Supplies the components for the workspace and snapshot containers. Host-side hooks take them
 * from the workspace component factory, and client-side hooks take them from the core component
 * factory. Each override only adds components to the container it is given.
 */
using JetBrains.dotCover.Core;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.ContainersFactory;
using JetBrains.dotCover.Workspace.SimpleContainer;
using JetBrains.dotCover.Core.SimpleContainer;

namespace JetBrains.dotCover.ConsoleRunner.Startup
{
  internal class SimpleWorkspaceContainersFactory : SimpleWorkspaceContainersFactoryBase
  {
    protected override void AddHostWorkspaceComponents(IModifiableContainer container)
    {
      WorkspaceComponentsFactory.AddWorkspaceComponents(container);
    }

    protected override void AddClientWorkspaceComponents(IModifiableContainer container)
    {
      CoreComponentsFactory.AddWorkspaceComponents(container);
    }

    protected override void AddHostSnapshotComponents(IModifiableContainer container)
    {
      WorkspaceComponentsFactory.AddSnapshotComponents(container);
    }

    protected override void AddClientSnapshotComponents(IModifiableContainer container)
    {
      CoreComponentsFactory.AddSnapshotComponents(container);
    }
  }
}
