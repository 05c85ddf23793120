/*
 * Launches a separate copy of the current runner as a long-lived coverage instance when
 * StartInstance is given, then waits until it reports being started or the timeout passes. The
 * child command line is rebuilt from this process's command line. Under a dotnet host or under
 * Mono, the entry assembly is put in front of it. A non-zero exit of the child is passed on as
 * this run's exit code, while a zero exit before start-up is treated as failure.
 */
using System;
using System.Diagnostics;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Instance
{
  internal class InstanceStarter
  {
    private static readonly TimeSpan ourDefaultStartInstanceTimeout = TimeSpan.FromSeconds(20);
    private readonly CommandExecutionContext myContext;
    [NotNull] private readonly IParameter<string> myStartInstance;
    [CanBeNull] private readonly IParameter<TimeSpan> myStartInstanceTimeout;

    public InstanceStarter(
      [NotNull] CommandExecutionContext context,
      [NotNull] IParametersBag bag)
    {
      myContext = context;
      myStartInstance = new InstanceIdParameter(bag, InstanceConstants.StartInstanceParameterName);
      // Without StartInstance the rest of the bag is left for the normal command, and the timeout
      // parameter stays null.
      if (!myStartInstance.HasValue)
        return;
      myStartInstanceTimeout = new TimeoutParameter(bag, InstanceConstants.StartInstanceTimeoutParameterName);
      // All remaining parameters belong to the child instance, so none of them are reported as
      // unused here.
      bag.MarkAllAsConsumed();
    }

    public bool ShouldStartNewInstance => myStartInstance.HasValue;


    public void Start()
    {
      var currentFileName = Process.GetCurrentProcess().MainModule?.FileName;
      var currentExecutableFile = FileSystemPath.TryParse(currentFileName);
      if (currentExecutableFile.IsEmpty)
        throw new CommandExecutionException("Failed to detect current process executable file location");

      myContext.MessageWriter.WriteInternalMessage("Instance executable: {0}", currentExecutableFile);

      var commandLine = InstanceProcessCommandLineBuilder.Build(myContext.CommandLine, myStartInstance.Value);
      // Under a dotnet host the entry assembly must be named explicitly; outside Windows it is run
      // through exec with its unix runtimeconfig file.
      if (currentExecutableFile.NameWithoutExtension.Equals("dotnet", StringComparison.OrdinalIgnoreCase))
      {
        var assemblyFile = FileSystemPath.TryParse(System.Reflection.Assembly.GetEntryAssembly()?.Location);
        if (assemblyFile.IsEmpty)
          throw new CommandExecutionException("Failed to detect current dotCover instance executable file location");
        commandLine = PlatformUtil.IsRunningUnderWindows ? $"\"{assemblyFile}\" {commandLine}" : $"exec --runtimeconfig \"{assemblyFile.ChangeExtension("unix.runtimeconfig.json")}\" \"{assemblyFile}\" {commandLine}";
      }
      // Under Mono the process is the runtime; the child runs the same assembly on it.
      else if (PlatformUtil.IsRunningOnMono)
        commandLine = $"\"{System.Reflection.Assembly.GetEntryAssembly()?.Location}\" {commandLine}";

      myContext.MessageWriter.WriteStatusMessage(Status.Normal, "Starting instance with parameters: '{0}'", commandLine);

      var launcher = new InstanceProcessLauncher(currentExecutableFile.FullPath, commandLine, myContext.StartupDirectory.FullPath, myContext.MessageWriter);
      // The wait defaults to 20 seconds when StartInstanceTimeout is not given.
      launcher.StartAndWaitUntilStarted(myStartInstanceTimeout.GetValueSafe(ourDefaultStartInstanceTimeout));

      var exitCode = launcher.ExitCode;
      // A value means the child has already exited; no value means it is still running as the
      // instance.
      if (exitCode.HasValue)
      {
        if (exitCode.Value != ExitCodes.Ok)
        {
          myContext.ExitCode = exitCode.Value; //report exit code of instance process
          myContext.MessageWriter.WriteDirectMessage(string.Empty);
          myContext.MessageWriter.WriteStatusMessage(
            Status.Error,
            "Coverage instance exited with exit code: {0}".FormatEx(exitCode.Value));
          return;
        }
        throw new CommandExecutionException("Coverage instance exited prematurely");
      }
    }
  }
}
