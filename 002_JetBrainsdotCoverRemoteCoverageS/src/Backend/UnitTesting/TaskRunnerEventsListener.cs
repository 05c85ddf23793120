/*
 * Receives each XML packet from a task runner channel and routes it by the name of its root
 * element. "empty" packets are dropped. A packet without a matching handler is forwarded to the
 * callback service registered for the channel's run id. A packet with a handler is parsed with the
 * channel's PacketReader and passed to that handler, then also forwarded unless the handler is
 * final. Exceptions are logged, not rethrown to the channel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.ReSharper.TaskRunnerFramework;
using JetBrains.Util;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend.UnitTesting
{
  [ShellComponent]
  internal class TaskRunnerEventsListener : IRemoteChannelMessageListener
  {
    [NotNull] private readonly ITaskRunnerPacketsBridge myTaskRunnerPacketsBridge;
    [NotNull] private readonly IDictionary<string, IRemoteTaskRunnerPacketHandler> myPacketHandlers;
    [NotNull] private readonly ILogger myLogger;

    public TaskRunnerEventsListener(
      [NotNull] ITaskRunnerPacketsBridge taskRunnerPacketsBridge, 
      [NotNull] IEnumerable<IRemoteTaskRunnerPacketHandler> packetHandlers,
      [NotNull] ILoggerProvider loggerProvider)
    {
      if (taskRunnerPacketsBridge == null) 
        throw new ArgumentNullException(nameof(taskRunnerPacketsBridge));
      if (packetHandlers == null) 
        throw new ArgumentNullException(nameof(packetHandlers));
      if (loggerProvider == null) 
        throw new ArgumentNullException(nameof(loggerProvider));

      myTaskRunnerPacketsBridge = taskRunnerPacketsBridge;
      // ToDictionary throws if two handlers report the same PacketName, so each packet name may
      // have only one handler.
      myPacketHandlers = packetHandlers.ToDictionary(handler => handler.PacketName);
      myLogger = loggerProvider.GetLogger(GetType());
    }

    public void RegisterPacketHandler(ITaskRunnerPacketHandler packetHandler)
    {
      // Handlers can only arrive as injected shell components through the constructor.
      throw new NotSupportedException("Packet handlers should be Shell components");
    }

    public void OnPacket(XmlReader reader, IRemoteChannel remoteChannel)
    {
      try
      {
        // Read moves to the packet's root element. ReadOuterXml then consumes that whole element,
        // so the reader given to a handler is already past it.
        reader.Read();
        var packetName = reader.Name;
        var rawPacket = reader.ReadOuterXml();
        if (packetName.Equals("empty"))
          return;

        if (!myPacketHandlers.TryGetValue(packetName, out var packetHandler))
        {
          BridgePacket(rawPacket, remoteChannel);
          return;
        }

        // The "packetReader" entry is placed on every channel by
        // TaskRunnerRemoteChannelProtocol.CreateChannel.
        if (!(remoteChannel["packetReader"] is PacketReader packetReader))
        {
          myLogger.Error("No PacketReader in RemoteChannel");
          return;
        }

        PacketData packetData;
        using (var stringReader = new StringReader(rawPacket))
        using (var xmlTextReader = new XmlTextReader(stringReader))
          packetData = packetReader.ReadPacket(xmlTextReader);

        // A non-final handler runs before forwarding; for example, the "agent" handler stores
        // "runId", which BridgePacket then reads.
        packetHandler.Accept(packetData.RemoteTask, packetData.Attributes, reader, remoteChannel);

        if (packetHandler.IsFinalHandler)
          return;

        BridgePacket(rawPacket, remoteChannel);
      }
      catch (Exception ex)
      {
        myLogger.LogExceptionSilently(ex);
      }
    }

    public void Info(string message, params object[] args) =>
      myLogger.Trace(message, args);

    private void BridgePacket(string packet, IRemoteChannel remoteChannel)
    {
      // The run id is the value AgentPacketHandler stored on this channel.
      var runId = (string) remoteChannel["runId"];
      if (!myTaskRunnerPacketsBridge.TryGetTaskRunnerCallbackService(runId, out var callbackService))
      {
        myLogger.Warn("Callback service for run '{0}' not found. Task runner will be stopped", runId);
        // With no callback service for this run, the runner is told to exit instead of its packets
        // being dropped silently.
        remoteChannel.SendPacket("<exit />");
        return;
      }

      callbackService.AcceptPacket(runId, packet);
    }

    public void OnError(string message)
    {
      myLogger.Error(message);
    }

    public void OnError(Exception exception)
    {
      myLogger.LogExceptionSilently(exception);
    }
  }
}
