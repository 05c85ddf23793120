/*
 * Gives each workspace its own snapshot directory under the dotCover host folder, as host folder /
 * RemoteCoverageServerSnapshots / workspace id. The host descriptor is built once per instance,
 * using the current wave number.
 */
using JetBrains.Application;
using JetBrains.Application.BuildScript.Application;
using JetBrains.dotCover.Workspace;
using JetBrains.Util;


namespace JetBrains.dotCover.RemoteCoverageServer.Backend
{
  [ShellComponent]
  internal class WorkspaceSnapshotsLocationProvider : IWorkspaceSnapshotsLocationProvider
  {
    private const string WorkspaceSnapshotsFolder = @"RemoteCoverageServerSnapshots";

    private readonly HostInfo myHostInfo;

    public WorkspaceSnapshotsLocationProvider()
    {
      myHostInfo = new HostInfo("dotCover", string.Empty, WaveInfo.Current.Number, true);
    }


    #region IWorkspaceSnapshotsLocationProvider members

    public FileSystemPath GetSnapshotDirectory(WorkspaceId workspaceId)
    {
      return HostFolderLocations.GetHostFolder(myHostInfo) / WorkspaceSnapshotsFolder / workspaceId.ToString();
    }

    #endregion
  }
}
