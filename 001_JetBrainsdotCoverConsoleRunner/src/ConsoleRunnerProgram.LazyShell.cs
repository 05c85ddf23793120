/*
 * Runs the console runner. It defines a process-wide lifetime, initializes logging with the
 * command line, and passes the arguments to the backend along with a callback that builds the
 * component container only on its first request. If that callback ever ran, the finally block
 * terminates the lifetime under a reentrancy guard, which shuts the shell down even when execution
 * threw.
 */
using System;
using JetBrains.Application;
using JetBrains.Application.Components;
using JetBrains.dotCover.ConsoleRunner.Util;
using JetBrains.dotCover.ShellBase;
using JetBrains.DataFlow;
using JetBrains.Threading;
using JetBrains.Util;
using JetBrains.Util.Logging;
namespace JetBrains.dotCover.ConsoleRunner
{
  internal static class ConsoleRunnerProgram
  {
    /// <summary>
    /// This is the parent of the host's lifetime, so terminating it in Main's finally block tears
    /// down everything the shell started.
    /// </summary>
    private static LifetimeDefinition ourLifetimeDefinition;
    private static IComponentContainer ourComponentContainer;

    [STAThread]
    public static int Main(string[] args)
    {
      ourLifetimeDefinition = Lifetimes.Define(EternalLifetime.Instance, "ConsoleRunnerLifetime");
      try
      {
        DotCoverLoggerInitializer.Initialize("dotCover Console Runner", new HostCommandLine(FileSystemUtil.GetCurrentDirectory(), args));
        int exitCode = ConsoleRunnerBackend.Execute(args, GetComponentContainer);
        Logger.LogMessage("Console Runner exit code: {0}", exitCode);
        return exitCode;
      }
      finally
      {
        if (ourComponentContainer != null)
        {
          Logger.LogMessage("Shutting down shell...");
          ReentrancyGuard.Current.Execute("ShutdownShell", ourLifetimeDefinition.Terminate);
        }
      }
    }


    private static IComponentContainer GetComponentContainer()
    {
      TempFolderUtil.EnsureTempFolderAvailable();
      // The container is cached after the first call, so repeated requests reuse one shell. The
      // temp-folder check above still runs on every call.
      if (ourComponentContainer == null)
      {
        Logger.LogMessage("Starting shell...");

        var descriptor = new DotCoverApplicationDescriptorLite();

        ReentrancyGuard.Current.Execute("StartShell",
          () => new DotCoverHost(ourLifetimeDefinition.Lifetime, descriptor, "ConsoleRunnerApplication"));

        // The host constructor's result is discarded, and the container is read from the platform
        // statics after construction.
        ourComponentContainer = PlatformObsoleteStatics.Instance.Components.ComponentContainer;
      }

      return ourComponentContainer;
    }
  }
}
