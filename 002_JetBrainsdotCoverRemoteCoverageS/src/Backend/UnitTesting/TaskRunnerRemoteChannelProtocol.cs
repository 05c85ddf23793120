/*
 * Creates a channel for each accepted socket and wires it to the message listener. Each channel
 * gets its own PacketReader, stored under the "packetReader" key that the listener looks up.
 * Protocol errors are passed on to the listener.
 */
using System;
using System.Net.Sockets;
using JetBrains.Application;
using JetBrains.ReSharper.TaskRunnerFramework;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend.UnitTesting
{
  [ShellComponent]
  internal class TaskRunnerRemoteChannelProtocol : IRemoteChannelProtocol
  {
    private readonly IRemoteChannelMessageListener myRemoteChannelMessageListener;

    public TaskRunnerRemoteChannelProtocol(IRemoteChannelMessageListener remoteChannelMessageListener)
    {
      myRemoteChannelMessageListener = remoteChannelMessageListener;
    }

    public IRemoteChannel CreateChannel(Socket clientSocket)
    {
      return new RemoteChannel(clientSocket, myRemoteChannelMessageListener)
      {
        ["packetReader"] = new PacketReader()
      };
    }

    public void OnError(Exception exception)
    {
      myRemoteChannelMessageListener.OnError(exception);
    }
  }
}
