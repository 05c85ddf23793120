/*
 * Entry point that parses the arguments and passes them, with the shared runner and logger, to
 * ConsoleRunnerController.Execute. It maps the boolean result to exit code 0 or -1.
 * ExecuteWithShell is the wrapper that Execute receives: it starts an application shell before
 * running the given action and shuts down any existing shell afterwards.
 */
using System;
using JetBrains.Application;
using JetBrains.dotCover.ConsoleRunner.Descriptor;
using JetBrains.dotCover.ConsoleRunner.Logger;
using JetBrains.dotCover.ConsoleRunner.Runner;
using JetBrains.Threading;

namespace JetBrains.dotCover.ConsoleRunner
{
  internal static class Program
  {
    public static int Main(string[] args)
    {
      CommandLine commandLine = new CommandLine(args);

      if (!ConsoleRunnerController.Execute(commandLine, MainRunner.Instance, MainLogger.Instance, ExecuteWithShell))
        return -1;

      return 0;
    }

    private static void ExecuteWithShell(Action action)
    {
      var consoleRunnerApplicationDescriptor = new LightConsoleRunnerApplicationDescriptor();
      try
      {
        ReentrancyGuard.Current.Execute("StartShell", delegate { consoleRunnerApplicationDescriptor.StartShell(); });
        action();
      }
      catch (Exception ex)
      {
        // Exceptions from shell startup or from the action are logged rather than rethrown.
        MainLogger.Instance.LogError(ErrorKind.UnhandledException, ex.ToString());
      }
      finally
      {
        if (Shell.HasInstance)
          ReentrancyGuard.Current.Execute("ShutdownShell", delegate { Shell.Instance.Shutdown(); });
      }
    }
  }
}
