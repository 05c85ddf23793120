using System;
using JetBrains.dotCover.RemoteCoverageServer.Api;
using JetBrains.dotCover.RemoteCoverageServer.Backend.UnitTesting;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend.Services
{
  /// <summary>Passes the packets of a client to the task runner of their run, through the bridge.</summary>
  internal class TaskRunnersService : ITaskRunnersService
  {
    private readonly ITaskRunnerPacketsBridge myTaskRunnerPacketsBridge;

    public TaskRunnersService(ITaskRunnerPacketsBridge taskRunnerPacketsBridge)
    {
      myTaskRunnerPacketsBridge = taskRunnerPacketsBridge;
    }

    public void SendPacket(string runId, string packet)
    {
      if (!myTaskRunnerPacketsBridge.TryGetTaskRunnerChannel(runId, out var channel))
        throw new ApplicationException($"No task runner is connected for run '{runId}'");
      channel.SendPacket(packet);
    }
  }
}
