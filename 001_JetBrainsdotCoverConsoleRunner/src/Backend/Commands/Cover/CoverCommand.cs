/*
 * Runs a coverage session: the constructor either hands off to a new-instance launcher or reads
 * every cover option from the parameter bag into helper processors, and Execute then drives the
 * session. Execute applies each configuration processor to a fresh configuration and starts the
 * profiler inside a transient workspace. It optionally starts the instance service on the running
 * session, blocks until profiling ends, and passes the collected results to the results processor.
 * Profiler callbacks flow into a nested collector that gathers snapshot index files, error-level
 * alerts and a graceful-finish flag. A nested viewer lets the profiler argument processor veto
 * core connections.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Identities;
using JetBrains.Profiler.Profile;
using JetBrains.Profiler.Profile.Bridge;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.ClientCore.Workspaces.Model;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Filtering;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Instance;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.Workspace;
using JetBrains.Profiler.Snapshot.Interface.Bridge;
using JetBrains.ProfilingInstance;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal class CoverCommand : IConsoleCommand
  {
    [NotNull] private readonly CommandExecutionContext myContext;
    [NotNull] private readonly InstanceStarter myInstanceStarter;
    [NotNull] private readonly UpdatesChecker myUpdatesChecker;
    [NotNull] private readonly InstanceServiceStarter myInstanceServiceStarter;
    [NotNull] private readonly IProfilerArgumentProcessor myProfilerArgumentProcessor;
    [NotNull] private readonly FilteringParametersProcessor myFilteringParametersProcessor;
    [NotNull] private readonly TempDirParameterProcessor myTempDirParameterProcessor;
    [NotNull] private readonly CoverageResultsProcessor myCoverageResultsProcessor;
    /// <summary>
    /// Fixed in the constructor and applied to the configuration in Execute, in array order.
    /// </summary>
    [NotNull] private readonly IEnumerable<ICoverageConfigurationParametersProcessor> myConfigurationParametersProcessors;

    public CoverCommand([NotNull] CommandExecutionContext context, [NotNull] IParametersBag bag,
      [NotNull] IProfilerArgumentProcessorFactory profilerArgumentProcessorFactory, bool reportIsOptional)
    {
      // Built first because, when a new instance must be started, the constructor returns here and
      // every other field stays null; Execute checks the same flag before it touches them.
      myInstanceStarter = new InstanceStarter(context, bag);
      if (myInstanceStarter.ShouldStartNewInstance)
        return;

      myContext = context;
      myUpdatesChecker = new UpdatesChecker(context, bag);
      myTempDirParameterProcessor = new TempDirParameterProcessor(context, bag);
      myInstanceServiceStarter = new InstanceServiceStarter(context, bag);
      // Created before the profiler argument processor because its CollectPerTest value, taken
      // from the report options, is passed into that processor's factory call.
      myCoverageResultsProcessor = new CoverageResultsProcessor(context, bag, reportIsOptional, myInstanceServiceStarter.ShouldStartService);
      // Needs the temp dir and the per-test flag from the processors above, so these constructor
      // steps can't be reordered.
      myProfilerArgumentProcessor = profilerArgumentProcessorFactory
        .CreateProfilerArgumentProcessor(context, bag, myTempDirParameterProcessor.TempDir, myCoverageResultsProcessor.CollectPerTest);
      // Checked during construction, so an incompatible combination fails before any session work
      // starts.
      myInstanceServiceStarter.AssertProfilerArgumentIsCompatible(myProfilerArgumentProcessor);
      myFilteringParametersProcessor = new FilteringParametersProcessor(context, bag, myProfilerArgumentProcessor);
      // The order in this array is the order in which ApplyParameters runs in Execute.
      myConfigurationParametersProcessors = new ICoverageConfigurationParametersProcessor[]
      {
        myProfilerArgumentProcessor, myFilteringParametersProcessor, myInstanceServiceStarter,
        myTempDirParameterProcessor, new ControlKindParametersProcessor(bag, myInstanceServiceStarter.ShouldStartService, myProfilerArgumentProcessor),
        new ProfilerCoreParametersProcessor(context, bag, myProfilerArgumentProcessor)
      };
    }

    public void Execute()
    {
      // Mirrors the early return in the constructor: in this case only the starter was
      // initialized.
      if (myInstanceStarter.ShouldStartNewInstance)
      {
        myInstanceStarter.Start();
        return;
      }

      myUpdatesChecker.CheckIfAllowed();
      // Checked before any configuration or workspace is created, so a service that can't start
      // fails the command early.
      if (myInstanceServiceStarter.ShouldStartService)
        myInstanceServiceStarter.AssertCanBeStarted();
      // A new configuration is created on each run, and every processor writes its parameters into
      // it.
      var configuration = myContext.ComponentContainer.GetComponent<IConfigurationFactory>().CreateConfiguration();
      foreach (ICoverageConfigurationParametersProcessor processor in myConfigurationParametersProcessors)
        processor.ApplyParameters(configuration);
      // The workspace is disposed only after results processing, because snapshot merging gets its
      // merger from this workspace.
      using (var workspace = new TransientWorkspace(myContext.ComponentContainer.GetComponent<IWorkspaceFactory>()))
      {
        myContext.MessageWriter.WriteStatusMessage(Status.Normal, "Coverage session started");

        var coverageResultsCollector = new CoverageResultsCollector(myContext.MessageWriter, myProfilerArgumentProcessor);
        var coreConnectionsFilter = new CoreConnectionsFilter(myProfilerArgumentProcessor);
        var profilingInstance = StartCoverageAnalysis(workspace, configuration, coverageResultsCollector, coreConnectionsFilter);

        // The service receives the live profiling instance, so it must start after
        // StartCoverageAnalysis and before the wait below.
        if (myInstanceServiceStarter.ShouldStartService)
          myInstanceServiceStarter.Start(myContext.ConsoleRunnerLifetime, profilingInstance);

        // The collector's snapshots and errors are read only after this wait, once the profiler
        // has reported the end of the session.
        profilingInstance.WaitForProfilingFinished();

        myContext.MessageWriter.WriteStatusMessage(Status.Normal, "Coverage session finished");

        myCoverageResultsProcessor.Process(
          coverageResultsCollector, workspace, myFilteringParametersProcessor.CoverageFilters,
          myFilteringParametersProcessor.AttributeFilters, myTempDirParameterProcessor.TempDir);
      }
    }

    /// <summary>
    /// Wraps any launch failure in CommandExecutionException, keeping the original as the inner
    /// exception, so callers see a single failure type.
    /// </summary>
    private static IMeasureProfilingInstance StartCoverageAnalysis(IWorkspace workspace, ICoverageConfiguration configuration,
      IProfilerResultsHandler resultsHandler, ICustomProfilingViewer coreConnectionsFilter)
    {
      var profilerLauncher = workspace.GetComponent<IProfilerLauncher>();
      try
      {
        return profilerLauncher.StartProfiling(configuration, resultsHandler, coreConnectionsFilter);
      }
      catch (Exception e)
      {
        throw new CommandExecutionException("Failed to start coverage analysis", e);
      }
    }

    /// <summary>
    /// Gives the profiler argument processor a veto over each profiler core that tries to connect
    /// during the session.
    /// </summary>
    private class CoreConnectionsFilter : ICustomProfilingViewer
    {
      private readonly IProfilerArgumentProcessor myProfilerArgumentProcessor;

      public CoreConnectionsFilter([NotNull] IProfilerArgumentProcessor profilerArgumentProcessor)
      {
        myProfilerArgumentProcessor = profilerArgumentProcessor;
      }

      public void BeforeProfilingStarted(Lifetime profilerLifetime, IHostProfileSubscription hostProfileSubscription)
      {
        // The subscription is tied to the profiler lifetime, so it ends with the session.
        hostProfileSubscription.Connecting.Advise(profilerLifetime, args =>
        {
          // A connection that is already cancelled is left alone; this handler can only set Cancel
          // to true and never sets it back to false.
          if (args.Cancel)
            return;

          bool shouldCancel;
          myProfilerArgumentProcessor.OnCoreConnecting(args.ProfileeProcessInfo, out shouldCancel);
          if (shouldCancel)
            args.Cancel = true;
        });
      }
    }

    /// <summary>
    /// Receives profiler callbacks and exposes what they gathered, as ICoverageResults, to
    /// CoverageResultsProcessor.
    /// </summary>
    private class CoverageResultsCollector : IProfilerResultsHandler, ICoverageResults
    {
      [NotNull] private readonly IMessageWriter myMessageWriter;
      [NotNull] private readonly IProfilerArgumentProcessor myProfilerArgumentProcessor;
      [NotNull] private readonly ICollection<FileSystemPath> mySnapshots;
      [NotNull] private readonly ICollection<string> myErrors;
      /// <summary>
      /// Guards the snapshot and error lists, which the callbacks write and the array properties
      /// read.
      /// </summary>
      [NotNull] private readonly object myLock = new object();

      public CoverageResultsCollector([NotNull] IMessageWriter messageWriter,
        [NotNull] IProfilerArgumentProcessor profilerArgumentProcessor)
      {
        myMessageWriter = messageWriter;
        myProfilerArgumentProcessor = profilerArgumentProcessor;
        mySnapshots = new List<FileSystemPath>();
        myErrors = new List<string>();
      }

      public void OnHostAlert(AlertEventArgs args)
      {
        myMessageWriter.WriteInternalMessage(string.Format("HostAlert event received: {0}, {1}, \"{2}\", HResult={3} ({4})",
          args.DateTime, args.Severity, args.Message, args.HResult, (int)args.HResult));
        // Every alert is logged, but only Error severity is kept; any kept error makes the results
        // processor fail the command.
        if (args.Severity != AlertSeverity.Error)
          return;

        lock (myLock)
          myErrors.Add(args.Message);
      }

      public void OnCoreAlert(AlertEventArgs args, int processId, string executable)
      {
        myMessageWriter.WriteInternalMessage(string.Format("CoreAlert event received, pid={0}: {1}, {2}, \"{3}\", HResult={4} ({5})",
          processId, args.DateTime, args.Severity, args.Message, args.HResult, (int)args.HResult));
        if (args.Severity != AlertSeverity.Error)
          return;

        lock (myLock)
          myErrors.Add(args.Message);
      }

      public void OnCoreConnected(CoreIdentity coreIdentity, ProfileeProcessInfo profileeProcessInfo) {}

      public void OnLogDone(LogDoneEventArgs args, ProfileeProcessInfo processInfo)
      {
        myMessageWriter.WriteInternalMessage(string.Format("LogDone event received from {0}, pid={1}: {2}",
          args.LogSource, processInfo?.ProcessId.ToString() ?? string.Empty, args.LogFile));

        // Without file logging there is no main log to embed into, and the graceful-finish flag
        // stays unchanged.
        if (!Logger.IsFileLoggingEnabled)
          return;

        ValidatingLogFileConsumer logFileConsumer = new ValidatingLogFileConsumer();

        // Only the embedded profiler's log goes through the validating consumer, and that is the
        // only log whose GracefulFinish is read below.
        LoggingUtils.EmbedProfilerLogIntoMainLog(args.LogFile.FullPath, args.LogSource,
          args.LogSource == LogSource.EmbeddedProfiler ? logFileConsumer : null);

        if (args.LogSource != LogSource.EmbeddedProfiler)
          return;

        // Combines logs with AND: the first log sets the value, and later logs can only turn true
        // into false. For example, logs reporting true, then false, then true leave false.
        GracefulFinishAccordingToLog = GracefulFinishAccordingToLog == null
          ? logFileConsumer.GracefulFinish
          : GracefulFinishAccordingToLog.Value && logFileConsumer.GracefulFinish;
      }

      public void OnSnapshotDone(SnapshotDoneEventArgs args, ProfileeProcessInfo processInfo)
      {
        myMessageWriter.WriteInternalMessage(string.Format("SnapshotDone event received, pid={0}: {1}",
          processInfo?.ProcessId.ToString() ?? string.Empty, args.IndexFile));

        lock (myLock)
          mySnapshots.Add(args.IndexFile);
      }

      public void OnProfilingFinished(ExitCodeGetter exitCodeGetter)
      {
        myMessageWriter.WriteInternalMessage("Finished event received");

        // Forwards the exit code getter so the argument processor can react to the end of
        // profiling.
        myProfilerArgumentProcessor.OnProfilingFinished(exitCodeGetter);
      }

      /// <summary>
      /// Returns a copy taken under the lock, so callers can iterate over it while callbacks keep
      /// adding entries.
      /// </summary>
      public FileSystemPath[] Snapshots
      {
        get
        {
          lock (myLock)
            return mySnapshots.ToArray();
        }
      }

      public string[] Errors
      {
        get
        {
          lock (myLock)
            return myErrors.ToArray();
        }
      }

      /// <summary>
      /// Stays null when no embedded profiler log was processed; the results processor warns only
      /// on an explicit false.
      /// </summary>
      public bool? GracefulFinishAccordingToLog { get; private set; }
    }
  }
}
