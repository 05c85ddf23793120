// The remote coverage server's service contracts and the callbacks its clients serve.
using System;
using System.Collections.Generic;
using System.IO;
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

  // The callbacks without a result are one-way: Mono's service side reads a callback's reply from
  // the session its dispatcher reads too, so a reply that arrives while the session is idle is lost.

  public interface IClientRegistrationServiceCallbackContract
  {
    /// <summary>Fails when the client is gone.</summary>
    [OperationContract(IsOneWay = true)]
    void CheckClientAvailability();
  }

  /// <summary>Takes the packets a task runner sends for a run of the client.</summary>
  public interface ITaskRunnerPacketsReceivingServiceCallbackContract
  {
    [OperationContract(IsOneWay = true)]
    void AcceptPacket(string runId, string packet);
  }

  public interface IUnitTestLaunchControllersServiceCallbackContract : ITaskRunnerPacketsReceivingServiceCallbackContract
  {
    [OperationContract(IsOneWay = true)]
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
  public interface IVersionService
  {
    /// <summary>The product version, as in "1.0.0".</summary>
    [OperationContract]
    string GetVersion();
  }

  [ServiceContract(CallbackContract = typeof(IClientRegistrationServiceCallbackContract))]
  public interface IClientRegistrationService
  {
    /// <summary>Fails for an id that is registered already.</summary>
    [OperationContract]
    void RegisterClient(string clientId);

    [OperationContract]
    void UnregisterClient(string clientId);
  }

  /// <summary>
  /// Storages of the files that clients send to the server: one folder on the server per client id,
  /// dropped when the client is gone or has not used it for the allowed inactivity period.
  /// </summary>
  [ServiceContract]
  public interface IFileStorageService
  {
    /// <summary>The full path of the client's storage folder on the server; made on first use.</summary>
    [OperationContract]
    string GetStorageFolder(string clientId);

    /// <summary>Writes the file at its path below the client's storage folder, replacing one there.</summary>
    [OperationContract]
    void UploadFile(FileUploadRequest request);

    /// <summary>The content of the file at the path below the client's storage folder.</summary>
    [OperationContract]
    Stream DownloadFile(string clientId, string relativePath);
  }

  /// <summary>A file for a client's storage: the content is the message body, so it may be streamed.</summary>
  [MessageContract]
  public class FileUploadRequest
  {
    [MessageHeader]
    public string ClientId { get; set; }

    /// <summary>Below the storage folder, with '/' between folders.</summary>
    [MessageHeader]
    public string RelativePath { get; set; }

    [MessageBodyMember]
    public Stream Content { get; set; }
  }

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

  /// <summary>The clients' way to the task runners of their runs.</summary>
  [ServiceContract]
  public interface ITaskRunnersService
  {
    /// <summary>Sends the packet to the task runner of the run; fails when none is connected for it.</summary>
    [OperationContract]
    void SendPacket(string runId, string packet);
  }

  public static class RemoteCoverageServerServicesAddressHelper
  {
    /// <summary>Each service is at the name of its contract below the server's address.</summary>
    public static string GetRelativeServiceAddress(Type contractType) => contractType.Name;
  }
}
