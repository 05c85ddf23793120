// Stand-in for the native profiler core's launcher: runs the target and takes coverage from Mono's coverage profiler.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using JetBrains.DataFlow;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.Snapshot;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Identities;
using JetBrains.Profiler.Profile;
using JetBrains.Profiler.Profile.Bridge;
using JetBrains.Profiler.Util.IO;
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
  /// </summary>
  public class MonoProfilerLauncher : IProfilerLauncher
  {
    public IMeasureProfilingInstance StartProfiling(ICoverageConfiguration configuration,
      IProfilerResultsHandler resultsHandler, ICustomProfilingViewer customProfilingViewer)
    {
      var config = (CoverageConfiguration) configuration;
      if (config.UnsupportedTarget != null || config.ControlKind != null)
        throw new NotSupportedException($"Covering {config.UnsupportedTarget ?? config.ControlKind + " control"} is not supported by this profiler");
      return new Session(config, resultsHandler, customProfilingViewer);
    }

    private sealed class Session : IMeasureProfilingInstance, IHostProfileSubscription
    {
      private readonly CoverageConfiguration myConfig;
      private readonly IProfilerResultsHandler myHandler;
      private readonly LifetimeDefinition myLifetime = new LifetimeDefinition();
      private readonly Signal<CoreConnectingEventArgs> myConnecting = new Signal<CoreConnectingEventArgs>();
      private readonly ManualResetEventSlim myFinished = new ManualResetEventSlim();
      private readonly FileSystemPath myTempDir;
      private readonly FileSystemPath mySessionDir;
      private readonly Process myProcess;

      public Session(CoverageConfiguration config, IProfilerResultsHandler handler, ICustomProfilingViewer viewer)
      {
        myConfig = config;
        myHandler = handler;
        myTempDir = string.IsNullOrEmpty(config.TempPath) ? TempUtil.TempPath : FileSystemPath.Parse(config.TempPath);
        mySessionDir = TempUtil.CreateSpecificTempDirectory(myTempDir, ".cov");
        try
        {
          viewer?.BeforeProfilingStarted(myLifetime.Lifetime, this);
          var filters = mySessionDir.Combine("filters.txt");
          using (var filter = new SnapshotFilter(config.Filters, config.AttributeFilters))
            File.WriteAllLines(filters.FullPath, filter.GetMonoExcludeLines());
          var info = new ProcessStartInfo(config.Executable, config.Arguments ?? "")
          {
            UseShellExecute = false,
            WorkingDirectory = config.WorkingDirectory ?? Environment.CurrentDirectory,
            RedirectStandardOutput = config.InterceptConsoleOutput,
            RedirectStandardError = config.InterceptConsoleOutput
          };
          info.EnvironmentVariables["MONO_ENV_OPTIONS"] = (Environment.GetEnvironmentVariable("MONO_ENV_OPTIONS") +
            $" --debug --profile=coverage:output=+{mySessionDir.Combine("coverage.xml")},covfilter-file={filters}").Trim();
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
        if (config.InterceptConsoleOutput)
        {
          myProcess.BeginOutputReadLine();
          myProcess.BeginErrorReadLine();
        }
        new Thread(Run) { IsBackground = true, Name = "Coverage session" }.Start();
      }

      public ISignal<CoreConnectingEventArgs> Connecting => myConnecting;

      /// <summary>Mono's coverage profiler collects from start to end; commands do not change that.</summary>
      public void ExecuteOrQueueCoreCommand(MeasureCoreCommand command) { }

      public void WaitForProfilingFinished() => myFinished.Wait();

      private void Run()
      {
        try
        {
          myProcess.WaitForExit();
          foreach (var file in mySessionDir.GetChildFiles("coverage.xml.*"))
            CollectProcess(file, int.Parse(file.ExtensionNoDot));
        }
        catch (Exception e)
        {
          myHandler.OnHostAlert(new AlertEventArgs(DateTime.Now, AlertSeverity.Error, e.Message, 0));
        }
        finally
        {
          int? exitCode = myProcess.HasExited ? myProcess.ExitCode : (int?) null;
          myHandler.OnProfilingFinished(_ => exitCode);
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

      /// <summary>Process masks match the process's name, for Mono the name of its .exe assembly.</summary>
      private bool IsProfiled(string processName)
      {
        var filters = myConfig.ProcessFilters;
        if (filters == null)
          return true;
        bool Matches(IEnumerable<string> masks) => masks.Any(m =>
          Regex.IsMatch(processName, "^" + Regex.Escape(m).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase));
        return (filters.IncludeFilters.Count == 0 || Matches(filters.IncludeFilters)) && !Matches(filters.ExcludeFilters);
      }
    }
  }
}
