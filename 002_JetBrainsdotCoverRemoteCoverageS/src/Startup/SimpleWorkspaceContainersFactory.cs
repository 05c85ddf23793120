/*
 * Supplies the four hooks the base workspace containers factory calls when it builds containers.
 * Host workspace and snapshot containers get the workspace layer's components, while client
 * workspace and snapshot containers get the core layer's. DotCoverHostsFactory registers an
 * instance of it in the simple host.
 */
using JetBrains.dotCover.Core.SimpleContainer;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Workspace.ContainersFactory;
using JetBrains.dotCover.Workspace.SimpleContainer;

namespace JetBrains.dotCover.RemoteCoverageServer.Startup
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
