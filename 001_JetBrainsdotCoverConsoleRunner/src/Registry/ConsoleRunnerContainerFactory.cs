/*
 * Fills containers at the workspace and snapshot levels. Host-side components come from
 * WorkspaceRegistry, and client-side components come from CoreRegistry. Each override makes
 * exactly one registry call with the container it is given.
 */
using JetBrains.dotCover.Core.Registry;
using JetBrains.dotCover.Workspace.ContainerFactory;
using JetBrains.dotCover.Resources.Registry;
using JetBrains.dotCover.Workspace.Impl.Registry;

namespace JetBrains.dotCover.ConsoleRunner.Registry
{
  internal class ConsoleRunnerContainerFactory : SimpleContainerFactoryBase
  {
    protected override void AddHostWorkspaceComponents(IModifiableContainer container)
    {
      WorkspaceRegistry.AddWorkspaceComponents(container);
    }

    protected override void AddClientWorkspaceComponents(IModifiableContainer container)
    {
      CoreRegistry.AddClientWorkspaceComponents(container);
    }

    protected override void AddHostSnapshotComponents(IModifiableContainer container)
    {
      WorkspaceRegistry.AddSnapshotComponents(container);
    }

    protected override void AddClientSnapshotComponents(IModifiableContainer container)
    {
      CoreRegistry.AddClientSnapshotComponents(container);
    }
  }
}
