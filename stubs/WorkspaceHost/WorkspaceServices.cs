// Part of the stand-in for the vendor's workspace host process: one workspace's services on Core's
// snapshot engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Impl;
using JetBrains.dotCover.Snapshot;
using JetBrains.dotCover.Workspace.Contract.ExternalWorkspace;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.SnapshotOperations;
using JetBrains.dotCover.Workspace.Contract.UnitTesting;
using JetBrains.dotCover.Workspace.Contract.WorkspaceCore;

namespace JetBrains.dotCover.WorkspaceHost
{
  /// <summary>
  /// The workspace's cumulative snapshot, opened or created, takes in the snapshots of unit-test runs.
  /// Its changes run one after another and write it at once, whatever the persistence mode; each
  /// change fires <see cref="SnapshotChangedSignal"/> to the registered receivers.
  /// </summary>
  internal sealed class WorkspaceServices : IAvailabilityCheckService, IProgressService, ISignalReceiverRegistrationService,
    IWorkspaceSnapshotManager, IUnitTestSessionsManager
  {
    public const string SnapshotChangedSignal = "CumulativeSnapshotChanged";

    private readonly object myLock = new object();
    private readonly Action<string> myLog;
    private readonly SnapshotMerger myMerger = new SnapshotMerger();
    private readonly Dictionary<string, ISignalTransmitter> myReceivers = new Dictionary<string, ISignalTransmitter>();
    private readonly Dictionary<string, Task> mySessions = new Dictionary<string, Task>();
    private readonly List<string> myOperations = new List<string>();
    private Task myChanges = Task.CompletedTask;
    private string mySnapshotPath;

    public WorkspaceServices(Action<string> log) => myLog = log;

    public void CheckAvailability() { }

    public string[] GetRunningOperations()
    {
      lock (myLock) return myOperations.ToArray();
    }

    public void RegisterSignalReceiver(string receiverId)
    {
      var transmitter = OperationContext.Current.GetCallbackChannel<ISignalTransmitter>();
      lock (myLock) myReceivers[receiverId] = transmitter;
    }

    public void DeregisterSignalReceiver(string receiverId)
    {
      lock (myLock) myReceivers.Remove(receiverId);
    }

    public void SetSnapshotPersistenceMode(SnapshotPersistenceMode mode) => myLog($"Persistence mode: {mode}");

    public Task OpenOrCreateCumulativeSnapshotAsync(string snapshotPath, IProgressId progressId) =>
      Change($"Opening cumulative snapshot '{snapshotPath}'", () =>
      {
        if (File.Exists(snapshotPath))
          CoverageSnapshotFile.Load(snapshotPath);
        else
        {
          Directory.CreateDirectory(Path.GetDirectoryName(snapshotPath));
          new CoverageSnapshotFile().Save(snapshotPath);
        }
        mySnapshotPath = snapshotPath;
      });

    /// <summary>The test groups' element ids are not kept: the snapshots name their tests themselves.</summary>
    public Task ProcessSnapshotsAsync(IProgressId progressId, List<string> snapshots, string sessionId,
      Dictionary<string, string[]> groupNamesToElementIdsMap)
    {
      lock (myLock)
        return mySessions[sessionId] = Change($"Merging {snapshots.Count} snapshot(s) of session '{sessionId}'", () =>
        {
          if (mySnapshotPath == null)
            throw new InvalidOperationException("No cumulative snapshot is open");
          myMerger.Merge(new[] { mySnapshotPath }.Concat(snapshots).ToArray(), mySnapshotPath, new MergeOptions(),
            Path.GetTempPath(), progressId).GetAwaiter().GetResult();
        });
    }

    public Task WaitForAnalysisFinishedAsync(string sessionId)
    {
      lock (myLock)
        return mySessions.TryGetValue(sessionId, out var task) ? task : Task.CompletedTask;
    }

    private Task Change(string operation, Action action)
    {
      lock (myLock)
        return myChanges = myChanges.ContinueWith(_ =>
        {
          lock (myLock) myOperations.Add(operation);
          try
          {
            action();
            myLog(operation + ": done");
          }
          finally
          {
            lock (myLock) myOperations.Remove(operation);
          }
          Fire(SnapshotChangedSignal);
        }, TaskScheduler.Default);
    }

    private void Fire(string signal)
    {
      KeyValuePair<string, ISignalTransmitter>[] receivers;
      lock (myLock) receivers = myReceivers.ToArray();
      foreach (var receiver in receivers)
      {
        try { receiver.Value.Fire(new SignalId(signal)); }
        catch (Exception e)
        {
          myLog($"Receiver '{receiver.Key}' dropped: {e.Message}");
          lock (myLock) myReceivers.Remove(receiver.Key);
        }
      }
    }
  }
}
