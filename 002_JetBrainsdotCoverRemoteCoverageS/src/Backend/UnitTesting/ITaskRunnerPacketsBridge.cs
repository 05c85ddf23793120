/*
 * Tracks two per-run registrations, both keyed by a run id string: a remote channel and a
 * packet-receiving callback service. Callback services can be unregistered, but channels have no
 * unregister member.
 */
using JetBrains.dotCover.RemoteCoverageServer.Api.Callbacks;
using JetBrains.ReSharper.TaskRunnerFramework;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend.UnitTesting
{
  internal interface ITaskRunnerPacketsBridge
  {
    void RegisterTaskRunnerChannel(string runId, IRemoteChannel remoteChannel);
    void RegisterTaskRunnerCallbackService(string runId, ITaskRunnerPacketsReceivingServiceCallbackContract callbackService);
    void UnregisterTaskRunnerCallbackService(string runId);
    /// <summary>
    /// Follows the Try pattern: the bool result reports whether a callback service was found for
    /// the run id.
    /// </summary>
    bool TryGetTaskRunnerCallbackService(string runId, out ITaskRunnerPacketsReceivingServiceCallbackContract callbackService);
    bool TryGetTaskRunnerChannel(string runId, out IRemoteChannel channel);
  }
}
