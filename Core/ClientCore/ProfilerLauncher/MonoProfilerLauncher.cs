// Stand-in for the native profiler core's launcher: runs the target and takes coverage from Mono's coverage profiler.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using JetBrains.DataFlow;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.Snapshot;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Configuration.Options;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Identities;
using JetBrains.Profiler.Profile;
using JetBrains.Profiler.Profile.Bridge;
using JetBrains.Profiler.Util.IO;
using JetBrains.Profiler.Windows.RemoteApi;
using JetBrains.ProfilingInstance;
using JetBrains.Util;

namespace JetBrains.dotCover.ClientCore.ProfilerLauncher.Impl
{
  /// <summary>
  /// Starts the target as the configuration says, with MONO_ENV_OPTIONS turning on Mono's coverage
  /// profiler in it and in every Mono process it starts (a process that is not Mono runs plainly).
  /// When the target has exited, each Mono process's coverage file becomes one snapshot: the
  /// process is offered to Connecting (process filters first), then core connected, snapshot done
  /// and log done are raised; profiling finished comes last, with the target's exit code. Child
  /// processes still running when the target exits are not waited for.
  /// A session that an instance controls (start-immediately set) gives the target a standard input
  /// of its own and passes its output on. Mono's counters come only at exit and cover the whole
  /// process, so Start and Pause can decide only this much: a process's hits count if recording
  /// had been started before it ended, else they are saved as 0. Detach closes the target's input,
  /// the one end that still lets Mono write the coverage (signals, measured, end Mono without it);
  /// a target still running after a grace time is killed, as is every process on KillAllCores, and
  /// leaves no coverage.
  /// With InProc control (a test run's data collector drives the session through a remote profile),
  /// each Mono process of the session connects to the remote profile as a core as soon as it is
  /// seen (processes are looked at every 100 ms through /proc); its hits count if the core was
  /// started, and the groups it was started in, but the default "Auxiliary" one, are the tests
  /// that the snapshot lists. Mono's counters cover the whole process, so the tests' own coverage
  /// is not told apart.
  /// </summary>
  public class MonoProfilerLauncher : IProfilerLauncher
  {
    public IMeasureProfilingInstance StartProfiling(ICoverageConfiguration configuration,
      IProfilerResultsHandler resultsHandler, ICustomProfilingViewer customProfilingViewer)
    {
      var config = (CoverageConfiguration) configuration;
      if (config.UnsupportedTarget != null || config.ControlKind != null && config.ControlKind != ControlKind.InProc)
        throw new NotSupportedException($"Covering {config.UnsupportedTarget ?? config.ControlKind + " control"} is not supported by this profiler");
      var profile = config.ControlKind == ControlKind.InProc
        ? RemoteProfileFactory.Find(config.ControlSettings) ?? throw new NotSupportedException($"No remote profile at '{config.ControlSettings}'")
        : null;
      return new Session(config, resultsHandler, customProfilingViewer, profile);
    }

    private sealed class Session : IMeasureProfilingInstance, IProfilingInstance, IHostProfileSubscription
    {
      private static readonly TimeSpan ourDetachGrace = TimeSpan.FromSeconds(5);
      private const string DefaultGroup = "Auxiliary"; // the console runner's group for code run between tests
      private readonly CoverageConfiguration myConfig;
      private readonly IProfilerResultsHandler myHandler;
      private readonly LifetimeDefinition myLifetime = new LifetimeDefinition();
      private readonly Signal<CoreConnectingEventArgs> myConnecting = new Signal<CoreConnectingEventArgs>();
      private readonly ManualResetEventSlim myFinished = new ManualResetEventSlim();
      private readonly FileSystemPath myTempDir;
      private readonly FileSystemPath mySessionDir;
      private readonly Process myProcess;
      private long myRecordingSince = long.MaxValue; // UTC ticks of the first Start
      private readonly RemoteProfile myProfile;
      private readonly Dictionary<int, RemoteCore> myCores = new Dictionary<int, RemoteCore>();
      private readonly HashSet<int> mySeen = new HashSet<int>();

      public Session(CoverageConfiguration config, IProfilerResultsHandler handler, ICustomProfilingViewer viewer, RemoteProfile profile)
      {
        myConfig = config;
        myHandler = handler;
        myProfile = profile;
        myTempDir = string.IsNullOrEmpty(config.TempPath) ? TempUtil.TempPath : FileSystemPath.Parse(config.TempPath);
        mySessionDir = TempUtil.CreateSpecificTempDirectory(myTempDir, ".cov");
        try
        {
          viewer?.BeforeProfilingStarted(myLifetime.Lifetime, this);
          var filters = mySessionDir.Combine("filters.txt");
          using (var filter = new SnapshotFilter(config.Filters, config.AttributeFilters))
            File.WriteAllLines(filters.FullPath, filter.GetMonoExcludeLines());
          // A controlled target gets its own input, and its output is passed on: the instance's
          // own output outlives its reader, and Mono throws on writes to such a pipe.
          var controlled = config.StartImmediately != null && config.ControlKind == null;
          var info = new ProcessStartInfo(config.Executable, config.Arguments ?? "")
          {
            UseShellExecute = false,
            WorkingDirectory = config.WorkingDirectory ?? Environment.CurrentDirectory,
            RedirectStandardOutput = config.InterceptConsoleOutput || controlled,
            RedirectStandardError = config.InterceptConsoleOutput || controlled,
            RedirectStandardInput = controlled
          };
          if (config.StartImmediately ?? true)
            myRecordingSince = DateTime.UtcNow.Ticks;
          info.EnvironmentVariables["MONO_ENV_OPTIONS"] = (Environment.GetEnvironmentVariable("MONO_ENV_OPTIONS") +
            $" --debug --profile=coverage:output=+{mySessionDir.Combine("coverage.xml")},covfilter-file={filters}").Trim();
          // Mono writes coverage as a process exits; the test platform kills a test host 100 ms after its
          // session unless told otherwise, which can cut that file short. A minute is given unless set.
          if (Environment.GetEnvironmentVariable("VSTEST_TESTHOST_SHUTDOWN_TIMEOUT") == null)
            info.EnvironmentVariables["VSTEST_TESTHOST_SHUTDOWN_TIMEOUT"] = "60000";
          myProcess = new Process { StartInfo = info };
          myProcess.OutputDataReceived += (_, e) => { if (e.Data != null) Console.Out.WriteLine(e.Data); };
          myProcess.ErrorDataReceived += (_, e) => { if (e.Data != null) Console.Error.WriteLine(e.Data); };
          myProcess.Start();
        }
        catch
        {
          mySessionDir.DeleteDirectory();
          myLifetime.Terminate();
          throw;
        }
        if (myProcess.StartInfo.RedirectStandardOutput)
        {
          myProcess.BeginOutputReadLine();
          myProcess.BeginErrorReadLine();
        }
        new Thread(Run) { IsBackground = true, Name = "Coverage session" }.Start();
      }

      public ISignal<CoreConnectingEventArgs> Connecting => myConnecting;

      /// <summary>Pause changes nothing that Mono's counters can tell (see the class).</summary>
      public void ExecuteOrQueueCoreCommand(MeasureCoreCommand command)
      {
        if (command == MeasureCoreCommand.Start)
          Interlocked.CompareExchange(ref myRecordingSince, DateTime.UtcNow.Ticks, long.MaxValue);
        if (command != MeasureCoreCommand.DetachAllImmediately)
          return;
        try { if (myProcess.StartInfo.RedirectStandardInput) myProcess.StandardInput.Close(); }
        catch (Exception e) when (e is IOException || e is InvalidOperationException) { }
        new Thread(() => { if (!myProcess.WaitForExit((int) ourDetachGrace.TotalMilliseconds)) KillAllCores(); }) { IsBackground = true }.Start();
      }

      public void KillAllCores() => ProcessUtil.KillTree(myProcess);

      public void WaitForProfilingFinished() => myFinished.Wait();

      private void Run()
      {
        try
        {
          if (myProfile != null)
          {
            while (!myProcess.WaitForExit(100))
              WatchCores();
            WatchCores();
          }
          myProcess.WaitForExit();
          foreach (var file in mySessionDir.GetChildFiles("coverage.xml.*"))
            if (new FileInfo(file.FullPath).Length == 0)
              myHandler.OnHostAlert(new AlertEventArgs(DateTime.Now, AlertSeverity.Warning,
                $"Process {file.ExtensionNoDot} was killed before Mono wrote its coverage", 0));
            else
              CollectProcess(file, int.Parse(file.ExtensionNoDot));
        }
        catch (Exception e)
        {
          try { myHandler.OnHostAlert(new AlertEventArgs(DateTime.Now, AlertSeverity.Error, e.Message, 0)); }
          catch (Exception) { } // a handler that has gone (a remote client) must not end the process
        }
        finally
        {
          int? exitCode = myProcess.HasExited ? myProcess.ExitCode : null;
          try { myHandler.OnProfilingFinished(_ => exitCode); }
          catch (Exception) { } // likewise
          mySessionDir.DeleteDirectory();
          myLifetime.Terminate();
          myFinished.Set();
        }
      }

      private void CollectProcess(FileSystemPath coverageFile, int processId)
      {
        var snapshot = new CoverageSnapshotFile();
        string mainAssembly;
        using (var filter = new SnapshotFilter(myConfig.Filters, myConfig.AttributeFilters))
          mainAssembly = MonoCoverageReader.Read(coverageFile.FullPath, filter, snapshot);
        myCores.TryGetValue(processId, out var core);
        foreach (var test in core?.Groups.Where(g => g != DefaultGroup) ?? new string[0])
          snapshot.AddTest(test);
        if (myProfile != null ? core?.Started != true : File.GetLastWriteTimeUtc(coverageFile.FullPath).Ticks < Interlocked.Read(ref myRecordingSince))
          foreach (var statement in snapshot.Modules.SelectMany(m => m.Types).SelectMany(t => t.Methods).SelectMany(m => m.Statements))
            statement.Hits = 0;
        var executable = processId == myProcess.Id ? myConfig.Executable : mainAssembly ?? "mono";
        var commandLine = processId == myProcess.Id ? (executable + " " + myConfig.Arguments).Trim() : executable;
        var processInfo = new ProfileeProcessInfo(processId, executable, commandLine);
        if (!IsProfiled(Path.GetFileName(mainAssembly ?? executable)))
          return;
        var connecting = new CoreConnectingEventArgs(processInfo);
        myConnecting.Fire(connecting);
        if (connecting.Cancel)
          return;
        myHandler.OnCoreConnected(new CoreIdentity(), processInfo);
        var snapshotFile = TempUtil.CreateSpecificTempFile(myTempDir, "dcvr");
        snapshot.Save(snapshotFile.FullPath);
        myHandler.OnSnapshotDone(new SnapshotDoneEventArgs(snapshotFile), processInfo);
        var log = mySessionDir.Combine($"core.{processId}.log");
        File.WriteAllLines(log.FullPath, new[]
        {
          $"Process {processId}: {commandLine}", $"Coverage of {snapshot.Modules.Count} module(s) saved to {snapshotFile}", "Finished"
        });
        myHandler.OnLogDone(new LogDoneEventArgs(LogSource.EmbeddedProfiler, log), processInfo);
      }

      /// <summary>
      /// Connects each new Mono process of the session (its environment names the session's folder)
      /// as a core, reports the paused cores again and tells the cores whose process has ended. A
      /// process that is not Mono is looked at again: it may be about to exec Mono. (Kernel threads,
      /// with no command line, have an environment that Mono can't read without a warning.)
      /// </summary>
      private void WatchCores()
      {
        foreach (var dir in Directory.Exists("/proc") ? Directory.GetDirectories("/proc") : new string[0])
        {
          if (!int.TryParse(Path.GetFileName(dir), out var pid) || mySeen.Contains(pid))
            continue;
          string[] environment, commandLine;
          try
          {
            commandLine = File.ReadAllText(dir + "/cmdline").Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
            if (commandLine.Length > 0 && !Path.GetFileName(commandLine[0]).StartsWith("mono"))
              continue;
            mySeen.Add(pid);
            if (commandLine.Length == 0)
              continue;
            environment = File.ReadAllText(dir + "/environ").Split('\0');
          }
          catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
          {
            mySeen.Add(pid);
            continue;
          }
          if (environment.Any(v => v.StartsWith("MONO_ENV_OPTIONS=") && v.Contains(mySessionDir.FullPath)))
          {
            var core = myProfile.Connect(new RemoteConnectionInfo
            {
              ProcessId = (uint) pid, FileName = commandLine[0], CommandLine = string.Join(" ", commandLine),
              CoreGuid = Guid.NewGuid(), IsFirstProcess = pid == myProcess.Id, ProfileInfo = "Mono coverage profiler",
              Runtime = new RemoteRuntimeInfo { Type = "Mono", Version = Environment.Version.ToString() },
              EnvironmentVariables = environment.Where(v => v.Length > 0).ToArray()
            });
            if (core != null)
              myCores[pid] = core;
          }
        }
        foreach (var pair in myCores.Where(c => !Directory.Exists("/proc/" + c.Key)))
          pair.Value.Exited();
        myProfile.ReportPausedCores();
      }

      /// <summary>Process masks match the process's name, for Mono the name of its .exe assembly.</summary>
      private bool IsProfiled(string processName)
      {
        var filters = myConfig.ProcessFilters;
        if (filters == null)
          return true;
        bool Matches(IEnumerable<string> masks) => masks.Any(m => SnapshotFilter.MaskRegex(m).IsMatch(processName));
        return (filters.IncludeFilters.Count == 0 || Matches(filters.IncludeFilters)) && !Matches(filters.ExcludeFilters);
      }
    }
  }
}
