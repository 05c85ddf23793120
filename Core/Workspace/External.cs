// A workspace that lives in a process of its own: its id, the services it offers over WCF and the
// addresses they are at, and how the server starts such a process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading.Tasks;
using JetBrains.Common.WCF.Client;
using JetBrains.dotCover.Core.Workspaces.Model.Interface.External;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.ExternalWorkspace;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.Workspace
{
  public sealed class WorkspaceId : IEquatable<WorkspaceId>
  {
    private readonly string myId;

    public WorkspaceId(string id)
    {
      myId = id ?? throw new ArgumentNullException(nameof(id));
    }

    public bool Equals(WorkspaceId other) => other != null && myId == other.myId;
    public override bool Equals(object obj) => Equals(obj as WorkspaceId);
    public override int GetHashCode() => myId.GetHashCode();
    public override string ToString() => myId;
  }
}

namespace JetBrains.dotCover.Workspace.Contract
{
  /// <summary>A service that a workspace offers to remote clients.</summary>
  public interface IServiceDescriptor
  {
    Type ContractType { get; }

    /// <summary>A time-critical service is called as it is, never through the asynchronous pattern.</summary>
    bool TimeCritical { get; }
  }
}

namespace JetBrains.dotCover.Workspace.Contract.Infrastructure
{
  /// <summary>The progress of a workspace's long operations.</summary>
  [ServiceContract]
  public interface IProgressService { }
}

namespace JetBrains.dotCover.Workspace.Contract.ExternalWorkspace
{
  [ServiceContract]
  public interface IAvailabilityCheckService
  {
    /// <summary>Fails when the workspace does not answer.</summary>
    [OperationContract]
    void CheckAvailability();
  }

  [Serializable]
  public sealed class SignalId
  {
    public SignalId(string id) { Id = id; }

    public string Id { get; }
  }

  public interface ISignalTransmitter
  {
    [OperationContract(IsOneWay = true)]
    void Fire(SignalId id);
  }

  /// <summary>A receiver registered here gets the workspace's signals through the caller's transmitter.</summary>
  [ServiceContract(CallbackContract = typeof(ISignalTransmitter))]
  public interface ISignalReceiverRegistrationService
  {
    [OperationContract]
    void RegisterSignalReceiver(string receiverId);

    [OperationContract]
    void DeregisterSignalReceiver(string receiverId);
  }

  public static class WorkspaceServiceAddressHelper
  {
    /// <summary>A workspace's services are at the name of their contract below the workspace's id.</summary>
    public static string GetRelativeServiceAddress(WorkspaceId workspaceId, Type contractType) =>
      workspaceId + "/" + contractType.Name;
  }
}

namespace JetBrains.dotCover.Workspace.Contract.WorkspaceCore
{
  public enum SnapshotPersistenceMode
  {
    /// <summary>The snapshot is written to its file only when asked to.</summary>
    OnRequest
  }

  [ServiceContract]
  public interface IWorkspaceSnapshotManager
  {
    [OperationContract]
    void SetSnapshotPersistenceMode(SnapshotPersistenceMode mode);

    /// <summary>Opens the cumulative snapshot at the path, creating it if there is none.</summary>
    [OperationContract]
    Task OpenOrCreateCumulativeSnapshotAsync(string snapshotPath, IProgressId progressId);
  }
}

namespace JetBrains.dotCover.Workspace.Contract.UnitTesting
{
  /// <summary>The coverage of a workspace's unit-test sessions.</summary>
  [ServiceContract]
  public interface IUnitTestSessionsManager
  {
    [OperationContract]
    Task WaitForAnalysisFinishedAsync(string sessionId);

    /// <summary>Adds the snapshots of a run to the session, grouped by the test groups' element ids.</summary>
    [OperationContract]
    Task ProcessSnapshotsAsync(IProgressId progressId, List<string> snapshots, string sessionId,
      Dictionary<string, string[]> groupNamesToElementIdsMap);
  }
}

namespace JetBrains.dotCover.Core.Workspaces.Model.Interface.External
{
  /// <summary>How the server starts a workspace host process.</summary>
  public interface IWorkspaceHostProcessParameters { }
}

namespace JetBrains.dotCover.Core.Workspaces.Model.External
{
  public class DefaultWorkspaceHostProcessParameters : IWorkspaceHostProcessParameters
  {
    public DefaultWorkspaceHostProcessParameters(ILoggerProvider loggerProvider) { }
  }

  public class WorkspaceHostTimeoutException : Exception
  {
    public WorkspaceHostTimeoutException(int timeout)
      : base($"The workspace host did not start within {timeout} ms")
    {
      Timeout = timeout;
    }

    /// <summary>In milliseconds.</summary>
    public int Timeout { get; }
  }

  public static class WorkspaceHostProcessStarter
  {
    /// <summary>
    /// Starts the workspace host process of the id for the lifetime and waits until its services are
    /// up; throws WorkspaceHostTimeoutException when that takes longer than the timeout (ms).
    /// </summary>
    public static void StartProcess(Lifetime lifetime, WorkspaceId workspaceId, IWorkspaceHostProcessParameters parameters,
      int initializationTimeout, out Process process) =>
      throw new NotImplementedException("Starting workspace host processes is not written yet.");
  }

  public static class ClientsPoolEx
  {
    public static TService RegisterAndGetWorkspaceService<TService>(this ClientsPool pool, Lifetime lifetime,
      WorkspaceId workspaceId, object callbackService) =>
      (TService) pool.RegisterAndGetWorkspaceService(lifetime, typeof(TService), workspaceId, callbackService);

    /// <summary>A client of the workspace's service, at the address the workspace serves it at.</summary>
    public static object RegisterAndGetWorkspaceService(this ClientsPool pool, Lifetime lifetime, Type contractType,
      WorkspaceId workspaceId, object callbackService) =>
      pool.RegisterAndGetService(lifetime, contractType,
        WorkspaceServiceAddressHelper.GetRelativeServiceAddress(workspaceId, contractType), callbackService);
  }
}
