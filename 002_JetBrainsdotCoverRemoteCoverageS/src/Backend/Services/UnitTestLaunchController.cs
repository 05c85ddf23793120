/*
 * Runs each unit-test task runner under the dotCover profiler for one coverage launch and sends
 * the resulting coverage snapshots to the workspace's unit-test session. CoverTaskRunner starts
 * one profiling instance per run id and registers it, so AbortRun or the end of the controller's
 * lifetime can kill it. A nested results handler turns profiler alerts into launch output and
 * snapshot events into snapshot processing. Snapshot processing and the launch-finishing step
 * share one single-threaded scheduler, so they never run at the same time. When the launch
 * finishes, the controller waits for analysis and then deletes every snapshot file it recorded;
 * mySyncObject guards the aborted-run set and the instance map together.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using JetBrains.Application.Threading;
using JetBrains.Application.Threading.Tasks;
using JetBrains.DataFlow;
using JetBrains.dotCover.Core.Filtering.Model.Interface;
using JetBrains.dotCover.Core.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;
using JetBrains.dotCover.RemoteCoverageServer.Api.Callbacks;
using JetBrains.dotCover.RemoteCoverageServer.Backend.UnitTesting;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.UnitTesting;
using JetBrains.ProfilingInstance;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Identities;
using JetBrains.Profiler.Profile;
using JetBrains.Profiler.Snapshot.Interface.Storage;
using JetBrains.ReSharper.TaskRunnerFramework;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.Util;
using JetBrains.Util.Threading.Tasks;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend.Services
{
  internal class UnitTestLaunchController
  {
    private readonly Lifetime myLifetime;
    private readonly string mySessionId;
    private readonly string myLaunchId;
    private readonly WorkspaceId myWorkspaceId;
    private readonly IConfigurationFactory myConfigurationFactory;
    private readonly IProfilerLauncher myProfilerLauncher;
    private readonly ICoverageSnapshotManager myCoverageSnapshotManager;
    private readonly ITaskRunnerPacketsBridge myTaskRunnerPacketsBridge;
    private readonly IWorkspaceHostsAccessor myWorkspaceHostsAccessor;
    private readonly int myUnitTestServerPort;
    private readonly IUnitTestLaunchControllersServiceCallbackContract myCallbackService;
    private readonly IThreading myThreading;
    private readonly CoverageFilterSet myCoverageFilters;
    private readonly AttributeFilterSet myAttributeFilters;
    /// <summary>
    /// Lifetime nested inside the controller's lifetime; OnBeforeLaunchFinished terminates it to
    /// end the scheduler below before the controller's own lifetime ends.
    /// </summary>
    private readonly LifetimeDefinition myProfilerEventsHandlingLifetimeDefinition;
    /// <summary>
    /// Single-threaded queue shared with every ProfilerResultsHandler; snapshot processing and
    /// launch finishing run on it one item at a time.
    /// </summary>
    private readonly SingleThreadExecutorView myProfilerEventsHandlingScheduler;

    /// <summary>
    /// Directory of the executing assembly; runner names are resolved against it, and the resolved
    /// path must stay inside it.
    /// </summary>
    private static readonly FileSystemPath ourTaskRunnersDirectory =
      FileSystemPath.Parse(Assembly.GetExecutingAssembly().Location).Directory;
    /// <summary>
    /// Guards myAbortedRunIds and myRunIdToProfilingInstance together, so an abort and a
    /// registration for the same run cannot interleave.
    /// </summary>
    private readonly object mySyncObject = new object();
    /// <summary>
    /// Run ids passed to AbortRun; kept so a run aborted before or during its start is skipped, or
    /// killed right after it starts, instead of being registered.
    /// </summary>
    private readonly JetHashSet<string> myAbortedRunIds = new JetHashSet<string>();
    private readonly IDictionary<string, IProfilingInstance> myRunIdToProfilingInstance = new Dictionary<string, IProfilingInstance>();
    /// <summary>
    /// Index files of every snapshot reported by any run, deleted after the launch finishes; locked
    /// on itself rather than on mySyncObject.
    /// </summary>
    private readonly ICollection<FileSystemPath> myAllSnapshots = new List<FileSystemPath>();

    public UnitTestLaunchController(
      Lifetime lifetime,
      string sessionId,
      string launchId,
      WorkspaceId workspaceId,
      CoverageFilterSet coverageFilters,
      AttributeFilterSet attributeFilters,
      IConfigurationFactory configurationFactory,
      IDefaultFiltersProvider defaultFiltersProvider,
      IProfilerLauncher profilerLauncher,
      ICoverageSnapshotManager coverageSnapshotManager,
      ITaskRunnerPacketsBridge taskRunnerPacketsBridge,
      IWorkspaceHostsAccessor workspaceHostsAccessor,
      int unitTestServerPort,
      IUnitTestLaunchControllersServiceCallbackContract callbackService,
      IThreading threading)
    {
      myLifetime = lifetime;
      mySessionId = sessionId;
      myLaunchId = launchId;
      myWorkspaceId = workspaceId;
      myConfigurationFactory = configurationFactory;
      myProfilerLauncher = profilerLauncher;
      myCoverageSnapshotManager = coverageSnapshotManager;
      myTaskRunnerPacketsBridge = taskRunnerPacketsBridge;
      myWorkspaceHostsAccessor = workspaceHostsAccessor;
      myUnitTestServerPort = unitTestServerPort;
      myCallbackService = callbackService;
      myThreading = threading;

      myProfilerEventsHandlingLifetimeDefinition = Lifetime.Define(lifetime);
      myProfilerEventsHandlingScheduler =
        new SingleThreadExecutorView(myProfilerEventsHandlingLifetimeDefinition.Lifetime, threading.Tasks,
          typeof(UnitTestLaunchController).Name + ".ProfilerEventsHandlingScheduler");

      var defaultFilters = defaultFiltersProvider.GetCoverageFilters();
      // The caller's include filters are kept as given, and the exclude filters are the caller's
      // plus the defaults with duplicates dropped; caller excludes {A} with default excludes {A,
      // B} give {A, B}.
      this.myCoverageFilters = new CoverageFilterSet(coverageFilters.IncludeFilters, coverageFilters.ExcludeFilters.Concat(defaultFilters.ExcludeFilters).Distinct());

      var defaultAttributeFilters = defaultFiltersProvider.GetAttributeFilters();
      // Same merge for attribute exclusions; no include list is built for attribute filters here.
      this.myAttributeFilters = new AttributeFilterSet(attributeFilters.ExcludeFilters.Concat(defaultAttributeFilters.ExcludeFilters).Distinct());

      // When the controller's lifetime ends, every profiling instance still registered is killed.
      lifetime.AddAction(AbortAllProfilingInstances);
    }

    /// <summary>
    /// Registers the run's callback service, then starts a task on the main guard that resolves the
    /// runner, launches it under the profiler and registers the instance. The profiling completion
    /// is attached to that task, and the callback service is unregistered once the task ends.
    /// </summary>
    public Task CoverTaskRunner([NotNull] string runId, [NotNull] string runnerName)
    {
      myTaskRunnerPacketsBridge.RegisterTaskRunnerCallbackService(runId, myCallbackService);

      var task = myThreading.Tasks.StartNew(
        myLifetime,
        Scheduling.MainGuard,
        () =>
        {
          lock (mySyncObject)
          {
            // A run aborted before this task got to execute is skipped without starting any
            // process.
            if (myAbortedRunIds.Contains(runId))
              return;
          }
          
          // Completed by the handler's OnProfilingFinished in its finally block, so it completes
          // even when snapshot processing throws.
          var profilingCompletionSource = new TaskCompletionSource<Missing>();

          var resultsHandler = new ProfilerResultsHandler(mySessionId, myLaunchId, runId, myWorkspaceId, myWorkspaceHostsAccessor, myCallbackService, myProfilerEventsHandlingScheduler, profilingCompletionSource, OnProfilerSnapshotDone);

          // runnerName comes from the caller, so the combined path is checked next: a name that
          // resolves outside the directory, for example through parent-directory segments, is
          // rejected, and so is a file that does not exist.
          var runnerPath = ourTaskRunnersDirectory / runnerName;
          if (!IsInTaskRunnersDirectory(runnerPath) || !runnerPath.ExistsFile)
            throw new NotSupportedException(string.Format("Unsupported tests runner: {0}", runnerPath));

          var configuration = CreateCoverageConfiguration(runId, runnerPath.FullPath);

          var profilingInstance = myProfilerLauncher.StartProfiling(configuration, resultsHandler);

          // AbortRun, or the end of the controller's lifetime, may arrive while StartProfiling is
          // still running. It then finds no instance to kill, so the check is repeated here and
          // the new instance is killed instead of being registered.
          lock (mySyncObject)
          {
            if (myAbortedRunIds.Contains(runId) || !myLifetime.IsAlive)
            {
              profilingInstance.KillAllCores();
              return;
            }
            // Registered only after the check above, so from here on AbortRun and
            // AbortAllProfilingInstances can find this instance and kill it.
            myRunIdToProfilingInstance[runId] = profilingInstance;
          }

          // Attaches the profiling completion to this task, so the task returned by
          // CoverTaskRunner does not finish before OnProfilingFinished has run.
          profilingCompletionSource.Task.AttachedToParent();
        });

      // This continuation has no condition, so it runs whether the task succeeded, failed or was
      // canceled.
      task.ContinueWith(t => myTaskRunnerPacketsBridge.UnregisterTaskRunnerCallbackService(runId));

      return task;
    }

    /// <summary>
    /// Marks the run as aborted and kills its instance if one is registered. A second call for the
    /// same id returns at once, because Add reports that the id is already present. If the run has
    /// not registered yet, CoverTaskRunner finds the mark and skips or kills the run itself.
    /// </summary>
    public void AbortRun([NotNull] string runId)
    {
      IProfilingInstance profilingInstance;
      lock (mySyncObject)
      {
        if (!myAbortedRunIds.Add(runId)) return;
        if (!myRunIdToProfilingInstance.TryGetValue(runId, out profilingInstance)) return;
      }
      // Killed outside the lock, so a slow kill does not hold up other runs starting or aborting.
      profilingInstance.KillAllCores();
    }

    /// <summary>
    /// Queued at high priority on the profiler-events scheduler. It terminates that scheduler's
    /// lifetime, then asks the workspace host to wait for the session's analysis. The wait is
    /// attached to the queued task, so a failed analysis surfaces as that task's exception.
    /// </summary>
    public Task OnBeforeLaunchFinished()
    {
      var task = myProfilerEventsHandlingScheduler.Queue(() =>
      {
        // Ends the lifetime the scheduler was created with, so no further profiler-event work for
        // this launch is handled after this point.
        myProfilerEventsHandlingLifetimeDefinition.Terminate();

        myWorkspaceHostsAccessor.ExecuteWithWorkspaceHost(myWorkspaceId, host =>
        {
          var unitTestSessionsManager = host.GetService<IUnitTestSessionsManager>();

          var waitTask = unitTestSessionsManager.WaitForAnalysisFinishedAsync(mySessionId);

          // Same as in AttachedToParent(), but we cannot force unwrap!
          waitTask.ContinueWith(t =>
          {
            // Rethrowing inside a continuation attached to the queued task faults that task, which
            // is how an analysis failure reaches the caller.
            if (t.Exception != null)
              throw t.Exception;
          }, CancellationToken.None, TaskContinuationOptions.AttachedToParent, myThreading.Tasks.Scheduler);
        });
      },  
      priority: TaskPriority.High);

      // Runs however the task ended, so the snapshot files are removed even when the analysis
      // fails.
      task.ContinueWith(_ => TryDeleteAllSnapshots(), myThreading.Tasks.Scheduler);

      return task;
    }

    /// <summary>
    /// Resolves both paths to absolute form and compares them by prefix, ignoring case. The base
    /// gets exactly one trailing separator, so a sibling directory such as "Runners2" does not
    /// count as inside "Runners". With base "C:\R", "C:\R\t.exe" passes, while "C:\R\..\x.exe"
    /// resolves to "C:\x.exe" and fails.
    /// </summary>
    private static bool IsInTaskRunnersDirectory([NotNull] FileSystemPath path)
    {
      var baseDirectory = Path.GetFullPath(ourTaskRunnersDirectory.FullPath)
        .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
      var fullPath = Path.GetFullPath(path.FullPath);
      return fullPath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Builds a configuration that starts the runner from the task-runners directory. Its command
    /// line points back to the unit-test server port for this run, and the merged coverage and
    /// attribute filters are applied.
    /// </summary>
    private ICoverageConfiguration CreateCoverageConfiguration(
      [NotNull] string runId,
      [NotNull] string runnerPath)
    {
      // The run id is passed twice, filling two separate argument positions of the builder.
      var arguments = TaskRunnerCommandLineBuilder.BuildCommandLine(runId, myUnitTestServerPort, runId);

      var configuration = myConfigurationFactory.CreateConfiguration(ConfigurationContext.OpenPort);
      configuration.SetStandaloneArgument(
        runnerPath,
        arguments,
        ourTaskRunnersDirectory.FullPath,
        skipCoverage: true,
        processFilters: null);

      configuration.SetFilters(myCoverageFilters);
      configuration.SetAttributeFilters(myAttributeFilters);

      return configuration;
    }

    /// <summary>
    /// Copies and clears the registry under the lock, then kills the instances outside it. After
    /// the clear, a later AbortRun for these ids finds no instance. CoverTaskRunner then kills any
    /// instance that starts late, because the lifetime is no longer alive.
    /// </summary>
    private void AbortAllProfilingInstances()
    {
      IEnumerable<IProfilingInstance> profilingInstances;
      lock (mySyncObject)
      {
        profilingInstances = myRunIdToProfilingInstance.Values.ToList();
        myRunIdToProfilingInstance.Clear();
      }

      foreach (var profilingInstance in profilingInstances)
        profilingInstance.KillAllCores();
    }

    /// <summary>
    /// Called by every run's handler, so TryDeleteAllSnapshots sees the index files of all runs in
    /// this launch.
    /// </summary>
    private void OnProfilerSnapshotDone(FileSystemPath indexFile)
    {
      lock (myAllSnapshots)
        myAllSnapshots.Add(indexFile);
    }

    /// <summary>
    /// Holds the list's lock for the whole loop, so a snapshot reported late cannot change the list
    /// while it is being iterated.
    /// </summary>
    private void TryDeleteAllSnapshots()
    {
      lock (myAllSnapshots)
      {
        foreach (var snapshot in myAllSnapshots)
          myCoverageSnapshotManager.TryDelete(new FileSystemStorageDescriptor(snapshot));
      }
    }

    [SuppressMessage("ReSharper", "MemberCanBePrivate.Local")]
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
    [SuppressMessage("ReSharper", "UnusedMember.Local")]
    private class ProfilerResultsHandler : IProfilerResultsHandler
    {
      private readonly string mySessionId;
      private readonly string myLaunchId;
      private readonly string myRunId;
      private readonly WorkspaceId myWorkspaceId;
      private readonly IWorkspaceHostsAccessor myWorkspaceHostsAccessor;
      private readonly IUnitTestLaunchControllersServiceCallbackContract myCallbackService;
      private readonly SingleThreadExecutorView myScheduler;
      private readonly TaskCompletionSource<Missing> myProfilingCompletionSource;
      private readonly Action<FileSystemPath> myOnSnapshotDone;
      /// <summary>
      /// Snapshots of this run only, locked on itself because both OnSnapshotDone and
      /// OnProfilingFinished read or change it.
      /// </summary>
      private readonly List<FileSystemPath> mySnapshots;

      public ProfilerResultsHandler(
        string sessionId, 
        string launchId,
        [NotNull] string runId,
        WorkspaceId workspaceId,
        IWorkspaceHostsAccessor workspaceHostsAccessor,
        IUnitTestLaunchControllersServiceCallbackContract callbackService,
        SingleThreadExecutorView scheduler,
        TaskCompletionSource<Missing> profilingCompletionSource,
        Action<FileSystemPath> onSnapshotDone)
      {
        mySessionId = sessionId;
        myLaunchId = launchId;
        myRunId = runId;
        myWorkspaceId = workspaceId;
        this.myWorkspaceHostsAccessor = workspaceHostsAccessor;
        this.myCallbackService = callbackService;
        this.myScheduler = scheduler;
        this.myProfilingCompletionSource = profilingCompletionSource;
        this.myOnSnapshotDone = onSnapshotDone;

        mySnapshots = new List<FileSystemPath>();
      }
        
      public void OnHostAlert(AlertEventArgs args)
      {
        OnProfilerAlertEvent(new MessageInfo(args));
      }

      public void OnCoreAlert(AlertEventArgs args, int processId, string executable)
      {
        OnProfilerAlertEvent(new MessageInfo(args, processId, executable));
      }

      public void OnCoreConnected(CoreIdentity coreIdentity, ProfileeProcessInfo profileeProcessInfo)
      {
      }

      private void OnProfilerAlertEvent([NotNull] MessageInfo messageInfo)
      {
        var output = string.Format("Profiler message: {0} ({1})", messageInfo.Message, messageInfo.ExecutableName);
        // Informational alerts are raised to warnings, and every other severity is reported as an
        // error.
        var severity = messageInfo.Severity == AlertSeverity.INFO
          ? LaunchOutputSeverity.WARNING
          : LaunchOutputSeverity.ERROR;

        myCallbackService.WriteToLaunchOutput(myLaunchId, output, severity);
      }

      public void OnLogDone(LogDoneEventArgs args, ProfileeProcessInfo processInfo)
      {
      }

      public void OnSnapshotDone(SnapshotDoneEventArgs args, ProfileeProcessInfo processInfo)
      {
        var output = string.Format("Profiler SnapshotDone event received: {0} ({1})", args.IndexFile, processInfo.Executable);
        myCallbackService.WriteToLaunchOutput(myLaunchId, output, LaunchOutputSeverity.INFO);

        // Recorded in the controller's list first, so the file is deleted at the end of the launch
        // whether or not this run processes it.
        myOnSnapshotDone(args.IndexFile);

        lock (mySnapshots)
        {
          mySnapshots.Add(args.IndexFile);

          // If this is not the first snapshot for this run, we don't have to process it, because it'll be processed eventually in the OnProfilingFinished() method
          if (mySnapshots.Count > 1)
            return;
        }

        // Only the first snapshot reaches this call; with three snapshots, the first is processed
        // now and all three are processed again in OnProfilingFinished.
        ProcessSnapshots(new List<FileSystemPath> {args.IndexFile});
      }

      public void OnProfilingFinished(ExitCodeGetter exitCodeGetter)
      {
        try
        {
          myCallbackService.WriteToLaunchOutput(myLaunchId, string.Format("Profiler ProfilingFinished event received in run {0}", myRunId), LaunchOutputSeverity.INFO);

          IReadOnlyCollection<FileSystemPath> snapshots;
          lock (mySnapshots)
            snapshots = mySnapshots.ToList();

          if (snapshots.IsEmpty())
          {
            myCallbackService.WriteToLaunchOutput(myLaunchId, string.Format("No coverage snapshots were received in run {0}", myRunId), LaunchOutputSeverity.INFO);
          }
          else if (snapshots.Count > 1)
          {
            // If there was only one snapshot, it has been already processed in OnSnapshotDone() method
            // Process all snapshots together
            ProcessSnapshots(snapshots);
          }
        }
        finally
        {
          // Set in finally so the completion source is completed even if logging or queuing
          // throws; otherwise the task it is attached to would stay unfinished.
          myProfilingCompletionSource.SetResult(Missing.Value);
        }
      }

      private void ProcessSnapshots(IReadOnlyCollection<FileSystemPath> snapshots)
      {
        // The group map is fetched on the calling thread before the work is queued, not inside the
        // queued item.
        var groupNamesToElementIdsMap = myCallbackService.GetGroupNamesToElementIdsMap(myRunId);
        myScheduler.Queue(() => myWorkspaceHostsAccessor.ExecuteWithWorkspaceHost(myWorkspaceId, workspaceHost =>
        {
          var processSnapshotsTaskName = string.Format("Processing coverage snapshots: {0}", snapshots.Select(s => string.Format("'{0}'", s)).Join(", "));
          myCallbackService.WriteToLaunchOutput(myLaunchId, processSnapshotsTaskName, LaunchOutputSeverity.INFO);

          var unitTestSessionsManager = workspaceHost.GetService<IUnitTestSessionsManager>();
          // The queued item does not wait for this task; its outcome is only reported by the
          // continuation below.
          var task = unitTestSessionsManager.ProcessSnapshotsAsync(NullProgressId.Instance, snapshots.Select(s => s.FullPath).ToList(), mySessionId, groupNamesToElementIdsMap);
          task.ContinueWith(
            t =>
            {
              // Cancellation is checked first, and a task neither canceled nor faulted counts as
              // done. A fault reports the base exception's message when an exception is available.
              if (t.IsCanceled)
                myCallbackService.WriteToLaunchOutput(myLaunchId, string.Format("{0} canceled", processSnapshotsTaskName), LaunchOutputSeverity.INFO);
              else if (!t.IsFaulted)
                myCallbackService.WriteToLaunchOutput(myLaunchId, string.Format("{0} done", processSnapshotsTaskName), LaunchOutputSeverity.INFO);
              else if (t.Exception != null)
                myCallbackService.WriteToLaunchOutput(myLaunchId, string.Format("{0} failed: {1}", processSnapshotsTaskName, t.Exception.GetBaseException().Message), LaunchOutputSeverity.ERROR);
              else
                myCallbackService.WriteToLaunchOutput(myLaunchId, string.Format("{0} failed", processSnapshotsTaskName), LaunchOutputSeverity.ERROR);
            });
        }),
        priority: TaskPriority.Normal);
      }
    }
  }
}
