// The remote coverage server's service contracts and the callbacks its clients serve.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using JetBrains.dotCover.RemoteCoverageServer.Api.Callbacks;
using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.RemoteCoverageServer.Api.Callbacks
{
  public enum LaunchOutputSeverity
  {
    INFO,
    WARNING,
    ERROR
  }

  public interface IClientRegistrationServiceCallbackContract
  {
    /// <summary>Fails when the client is gone.</summary>
    [OperationContract]
    void CheckClientAvailability();
  }

  /// <summary>Takes the packets a task runner sends for a run of the client.</summary>
  public interface ITaskRunnerPacketsReceivingServiceCallbackContract
  {
    [OperationContract]
    void AcceptPacket(string runId, string packet);
  }

  public interface IUnitTestLaunchControllersServiceCallbackContract : ITaskRunnerPacketsReceivingServiceCallbackContract
  {
    [OperationContract]
    void WriteToLaunchOutput(string launchId, string output, LaunchOutputSeverity severity);

    /// <summary>For each test group of the run, the ids of its elements.</summary>
    [OperationContract]
    Dictionary<string, string[]> GetGroupNamesToElementIdsMap(string runId);
  }
}

namespace JetBrains.dotCover.RemoteCoverageServer.Api
{
  /// <summary>The server's version.</summary>
  [ServiceContract]
  public interface IVersionService { }

  [ServiceContract(CallbackContract = typeof(IClientRegistrationServiceCallbackContract))]
  public interface IClientRegistrationService
  {
    /// <summary>Fails for an id that is registered already.</summary>
    [OperationContract]
    void RegisterClient(string clientId);

    [OperationContract]
    void UnregisterClient(string clientId);
  }

  /// <summary>Storages of the files that clients send to the server.</summary>
  [ServiceContract]
  public interface IFileStorageService { }

  [ServiceContract]
  public interface IWorkspaceHostsService
  {
    /// <summary>Hands a workspace host out to the caller; the result is its id.</summary>
    [OperationContract]
    Task<string> GetWorkspaceHostAsync();

    [OperationContract]
    void ReleaseWorkspaceHost(string workspaceId);
  }

  /// <summary>A service whose client takes the packets of its task runners' runs.</summary>
  [ServiceContract(CallbackContract = typeof(ITaskRunnerPacketsReceivingServiceCallbackContract))]
  public interface ITaskRunnerPacketsReceivingService { }

  [ServiceContract(CallbackContract = typeof(IUnitTestLaunchControllersServiceCallbackContract))]
  public interface IUnitTestLaunchControllersService : ITaskRunnerPacketsReceivingService
  {
    [OperationContract]
    void CreateUnitTestLaunchController(string clientId, string sessionId, string launchId, string workspaceIdString,
      CoverageFilterSet coverageFilters, AttributeFilterSet attributeFilters);

    [OperationContract]
    Task CoverTaskRunner(string launchId, string runId, string runnerName);

    [OperationContract]
    void AbortRun(string launchId, string runId);

    [OperationContract]
    Task BeforeLaunchFinished(string launchId);
  }

  /// <summary>The task runners' side of the runs.</summary>
  [ServiceContract]
  public interface ITaskRunnersService { }

  public static class RemoteCoverageServerServicesAddressHelper
  {
    /// <summary>Each service is at the name of its contract below the server's address.</summary>
    public static string GetRelativeServiceAddress(Type contractType) => contractType.Name;
  }
}

namespace JetBrains.dotCover.RemoteCoverageServer.Backend.Services
{
  using JetBrains.dotCover.RemoteCoverageServer.Api;

  public class VersionService : IVersionService { }
}
