/*
 * WCF service contract: three operations take a timeout and return a DotCoverWcfServiceResponse,
 * and GetProcessId returns an int process identifier.
 */
using System;
using System.ServiceModel;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Instance
{
  [ServiceContract]
  public interface IDotCoverWcfInterface
  {
    [OperationContract]
    DotCoverWcfServiceResponse Cover(TimeSpan timeout);

    [OperationContract]
    DotCoverWcfServiceResponse Pause(TimeSpan timeout);

    [OperationContract]
    DotCoverWcfServiceResponse GetSnapshotAndKillChildren(TimeSpan timeout);

    [OperationContract]
    int GetProcessId();
  }
}
