/*
 * Keeps two registries keyed by run id: task runner channels and callback services, both behind
 * one lock. A channel drops out automatically when it finishes, while a callback service is
 * removed only by UnregisterTaskRunnerCallbackService.
 */
using System.Collections.Generic;
using JetBrains.Application;
using JetBrains.dotCover.RemoteCoverageServer.Api.Callbacks;
using JetBrains.ReSharper.TaskRunnerFramework;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend.UnitTesting
{
  [ShellComponent]
  internal class TaskRunnerPacketsBridge : ITaskRunnerPacketsBridge
  {
    private readonly object myInfoAccess = new object();
    private readonly IDictionary<string, IRemoteChannel> myRemoteChannels = new Dictionary<string, IRemoteChannel>();
    private readonly IDictionary<string, ITaskRunnerPacketsReceivingServiceCallbackContract> myCallbackServices = new Dictionary<string, ITaskRunnerPacketsReceivingServiceCallbackContract>();

    public void RegisterTaskRunnerChannel(string runId, IRemoteChannel remoteChannel)
    {
      lock (myInfoAccess)
        myRemoteChannels[runId] = remoteChannel;

      // Removal is by run id, so the entry disappears on finish without the caller unregistering
      // it.
      remoteChannel.OnFinish(() =>
      {
        lock (myInfoAccess)
          myRemoteChannels.Remove(runId);
      });
    }

    public void RegisterTaskRunnerCallbackService(string runId, ITaskRunnerPacketsReceivingServiceCallbackContract callbackService)
    {
      lock (myInfoAccess)
        myCallbackServices[runId] = callbackService;
    }

    /// <summary>
    /// Removing an id that is not present does nothing.
    /// </summary>
    public void UnregisterTaskRunnerCallbackService(string runId)
    {
      lock (myInfoAccess)
        myCallbackServices.Remove(runId);
    }

    public bool TryGetTaskRunnerCallbackService(string runId, out ITaskRunnerPacketsReceivingServiceCallbackContract callbackService)
    {
      lock (myInfoAccess)
        return myCallbackServices.TryGetValue(runId, out callbackService);
    }

    public bool TryGetTaskRunnerChannel(string runId, out IRemoteChannel channel)
    {
      lock (myInfoAccess)
        return myRemoteChannels.TryGetValue(runId, out channel);
    }
  }
}
