// A workspace that lives in a process of its own: its id, the services it offers over WCF and the
// addresses they are at, and how the server starts such a process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;
using JetBrains.Common.WCF.Client;
using JetBrains.dotCover.Core.Workspaces.Model.Interface.External;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.ExternalWorkspace;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.Lifetimes;
using JetBrains.Util;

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

  public sealed class ServiceDescriptor : IServiceDescriptor
  {
    public ServiceDescriptor(Type contractType) => ContractType = contractType;

    public Type ContractType { get; }
    public bool TimeCritical => false;
  }
}

namespace JetBrains.dotCover.Workspace.Contract.Infrastructure
{
  /// <summary>The progress of a workspace's long operations.</summary>
  [ServiceContract]
  public interface IProgressService
  {
    /// <summary>What the workspace is busy with, one line an operation.</summary>
    [OperationContract]
    string[] GetRunningOperations();
  }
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

  [ServiceContract, ServiceKnownType(typeof(NullProgressId))]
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
  [ServiceContract, ServiceKnownType(typeof(NullProgressId))]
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
  public interface IWorkspaceHostProcessParameters
  {
    /// <summary>The workspace host program.</summary>
    string ExecutablePath { get; }

    /// <summary>Takes what the host prints.</summary>
    ILogger Logger { get; }
  }
}

namespace JetBrains.dotCover.Core.Workspaces.Model.External
{
  /// <summary>The workspace host program installed beside the server.</summary>
  public class DefaultWorkspaceHostProcessParameters : IWorkspaceHostProcessParameters
  {
    public const string ExecutableName = "JetBrains.dotCover.WorkspaceHost.exe";

    public DefaultWorkspaceHostProcessParameters(ILoggerProvider loggerProvider)
    {
      Logger = loggerProvider.GetLogger(typeof(WorkspaceHostProcessStarter));
    }

    public string ExecutablePath { get; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ExecutableName);
    public ILogger Logger { get; }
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

  /// <summary>
  /// A workspace host is started with its workspace id, prints <see cref="ReadyLine"/> once its services
  /// are up, and serves until its standard input closes.
  /// </summary>
  public static class WorkspaceHostProcessStarter
  {
    public const string ReadyLine = "Workspace host is ready";
    private const int ExitTimeout = 5000;

    /// <summary>
    /// Starts the workspace host process of the id for the lifetime and waits until its services are
    /// up; throws WorkspaceHostTimeoutException when that takes longer than the timeout (ms).
    /// </summary>
    public static void StartProcess(Lifetime lifetime, WorkspaceId workspaceId, IWorkspaceHostProcessParameters parameters,
      int initializationTimeout, out Process process)
    {
      var program = parameters.ExecutablePath;
      if (!File.Exists(program))
        throw new FileNotFoundException($"No workspace host program '{program}'", program);
      var info = PlatformUtil.IsRunningOnMono
        ? new ProcessStartInfo("mono", $"--debug \"{program}\" {workspaceId}")
        : new ProcessStartInfo(program, workspaceId.ToString());
      info.UseShellExecute = false;
      info.CreateNoWindow = true;
      info.RedirectStandardInput = info.RedirectStandardOutput = info.RedirectStandardError = true;

      var ready = new TaskCompletionSource<bool>();
      var host = process = new Process { StartInfo = info };
      host.OutputDataReceived += (_, e) =>
      {
        if (e.Data == null)
          ready.TrySetResult(false); // exited
        else if (e.Data == ReadyLine)
          ready.TrySetResult(true);
        else
          parameters.Logger.Info("Workspace host '{0}': {1}", workspaceId, e.Data);
      };
      host.ErrorDataReceived += (_, e) =>
      {
        if (e.Data != null)
          parameters.Logger.Warn("Workspace host '{0}': {1}", workspaceId, e.Data);
      };
      host.Start();
      host.BeginOutputReadLine();
      host.BeginErrorReadLine();
      parameters.Logger.Info("Workspace host '{0}' started, process {1}", workspaceId, host.Id);
      lifetime.OnTermination(() => Stop(host));

      if (!ready.Task.Wait(initializationTimeout))
      {
        Stop(host);
        throw new WorkspaceHostTimeoutException(initializationTimeout);
      }
      if (!ready.Task.Result)
      {
        host.WaitForExit();
        throw new ApplicationException($"The workspace host '{workspaceId}' exited with code {host.ExitCode} before it was ready");
      }
    }

    /// <summary>Closes the host's input; kills a host that does not exit then.</summary>
    private static void Stop(Process host)
    {
      try
      {
        if (host.HasExited)
          return;
        host.StandardInput.Close();
        if (!host.WaitForExit(ExitTimeout))
          host.Kill();
      }
      catch (Exception)
      {
        // gone already
      }
    }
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
