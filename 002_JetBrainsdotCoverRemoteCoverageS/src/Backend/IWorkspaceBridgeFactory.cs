/*
 * Declares a single call that creates a bridge for a given workspace host.
 */
namespace JetBrains.dotCover.RemoteCoverageServer.Backend
{
    internal interface IWorkspaceBridgeFactory
    {
        void CreateWorkspaceBridge(IWorkspaceHost workspaceHost);
    }
}
