/*
 * Declares a lookup from a workspace identifier to the directory holding that workspace's
 * snapshots.
 */
using JetBrains.Util;
using JetBrains.dotCover.Workspace;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend
{
  internal interface IWorkspaceSnapshotsLocationProvider
  {
    FileSystemPath GetSnapshotDirectory(WorkspaceId workspaceId);
  }
}
