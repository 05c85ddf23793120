/*
 * Handles the "cache-folder" packet by scheduling deletion of the named folder once the channel
 * finishes. It is final, so the packet is never forwarded.
 */
using System.Collections.Generic;
using System.Xml;
using JetBrains.Application;
using JetBrains.ReSharper.TaskRunnerFramework;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend.UnitTesting.TaskRunnerPacketHandlers
{
  [ShellComponent]
  internal class CacheFolderPacketHandler : IRemoteTaskRunnerPacketHandler
  {
    public string PacketName => "cache-folder";

    public void Accept(RemoteTask remoteTask, IDictionary<string, string> attributes, XmlReader reader, IRemoteChannel remoteChannel)
    {
      var path = attributes["path"];
      var folderPath = FileSystemPath.TryParse(path);
      // A path that cannot be parsed gives an empty path, and nothing is scheduled.
      if (folderPath.IsEmpty) return;
      // Errors from the deletion are passed to CatchIgnore instead of escaping the finish
      // callback.
      remoteChannel.OnFinish(() => Logger.CatchIgnore(() => folderPath.Delete()));
    }

    public bool IsFinalHandler => true;
  }
}
