/*
 * Provides the remote coverage server's container factory, which overrides four hooks of its base
 * class. Host-side workspace and snapshot containers are filled from the workspace registry, and
 * client-side ones from the core registry.
 */
using JetBrains.dotCover.Core.Registry;
using JetBrains.dotCover.Resources.Registry;
using JetBrains.dotCover.Workspace.ContainerFactory;
using JetBrains.dotCover.Workspace.Impl.Registry;

namespace JetBrains.dotCover.RemoteCoverageServer.Registry
{
  internal class RemoteCoverageServerContainerFactory : SimpleContainerFactoryBase
  {
    /// <summary>
    /// Each override only delegates to a registry call, so any change to what goes into that
    /// container belongs in the matching registry.
    /// </summary>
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
