/*
 * RD RPC interface for driving a running instance: start or pause coverage, take a snapshot while
 * ending child processes, or get its process ID.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Rd.Reflection;

namespace JetBrains.dotCover.ConsoleRunner.Backend
{
  [RdRpc]
  public interface IDotCoverInstance
  {
    Task<DotCoverInstanceResponse> Cover();

    Task<DotCoverInstanceResponse> Pause();

    Task<DotCoverInstanceResponse> GetSnapshotAndKillChildren(TimeSpan timeout);

    Task<int> GetProcessId();
  }
}
