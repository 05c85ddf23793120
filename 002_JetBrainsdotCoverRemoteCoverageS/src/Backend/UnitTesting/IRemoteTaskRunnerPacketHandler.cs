/*
 * Extends the task runner packet handler contract with a flag that marks a handler as final.
 */
using JetBrains.ReSharper.TaskRunnerFramework;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend.UnitTesting
{
  internal interface IRemoteTaskRunnerPacketHandler :
    ITaskRunnerPacketHandler
  {
    bool IsFinalHandler { get; }
  }
}
