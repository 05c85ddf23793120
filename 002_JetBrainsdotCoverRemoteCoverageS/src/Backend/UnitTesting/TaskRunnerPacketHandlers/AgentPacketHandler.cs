/*
 * Handles the "agent" packet, which identifies the run. Its "id" attribute becomes the run id,
 * which is stored on the channel under "runId" and registered with the bridge. The handler is not
 * final, so the packet is still forwarded afterwards.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.ReSharper.TaskRunnerFramework;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend.UnitTesting.TaskRunnerPacketHandlers
{
  [ShellComponent]
  internal class AgentPacketHandler : IRemoteTaskRunnerPacketHandler
  {
    [NotNull] private readonly ITaskRunnerPacketsBridge myTaskRunnerPacketsBridge;

    public AgentPacketHandler([NotNull] ITaskRunnerPacketsBridge taskRunnerPacketsBridge) =>
      myTaskRunnerPacketsBridge = taskRunnerPacketsBridge 
        ?? throw new ArgumentNullException(nameof(taskRunnerPacketsBridge));

    public string PacketName => "agent";

    public void Accept(RemoteTask remoteTask, IDictionary<string, string> attributes, XmlReader reader, IRemoteChannel remoteChannel)
    {
      // A missing "id" attribute makes this lookup throw, and TaskRunnerEventsListener logs the
      // exception.
      var runId = attributes["id"];
      // Must be set before the listener forwards this packet, because BridgePacket reads "runId"
      // from the channel.
      remoteChannel["runId"] = runId;
      myTaskRunnerPacketsBridge.RegisterTaskRunnerChannel(runId, remoteChannel);
    }

    public bool IsFinalHandler => false;
  }
}
