/*
 * Fills workspace and snapshot containers by calling module factories in a fixed order. The
 * console runner adds workspace-level components only, and nothing at snapshot level.
 */
using JetBrains.dotCover.ClientCore.SimpleContainer;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Embedded;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Workspace.ContainersFactory;
using JetBrains.dotCover.Workspace.SimpleContainer;

namespace JetBrains.dotCover.ConsoleRunner.SimpleContainer
{
  internal class SimpleWorkspaceContainersFactory : SimpleWorkspaceContainersFactoryBase, IEmbeddedWorkspaceContainersFactory
  {
    protected override void AddWorkspaceComponents(IModifiableContainer container)
    {
      // Console runner components are added before the shared workspace and client-core ones.
      ConsoleRunnerComponentsFactory.AddWorkspaceComponents(container);
      WorkspaceComponentsFactory.AddWorkspaceComponents(container);
      ClientCoreComponentsFactory.AddWorkspaceComponents(container);
    }

    protected override void AddSnapshotComponents(IModifiableContainer container)
    {
      WorkspaceComponentsFactory.AddSnapshotComponents(container);
      ClientCoreComponentsFactory.AddSnapshotComponents(container);
    }
  }
}
