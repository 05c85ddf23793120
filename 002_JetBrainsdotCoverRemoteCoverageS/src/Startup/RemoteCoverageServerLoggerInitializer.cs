/*
 * Configures logging from the LogFile and LogLevel keys. A command-line key takes precedence over
 * the application setting of the same name. When neither source names a log file, logging is left
 * unconfigured. The level may still be null and is passed on as it is.
 */
using System.Configuration;
using JetBrains.Annotations;
using JetBrains.Application.Hosting;
using JetBrains.dotCover.Shared.Logging;

namespace JetBrains.dotCover.RemoteCoverageServer.Startup
{
  internal static class RemoteCoverageServerLoggerInitializer
  {
    public static void Initialize([NotNull] string entryPointName, [NotNull] IHostCommandLine commandLine)
    {
      string logFile;
      if (commandLine.IsKeyDefined("LogFile"))
      {
        logFile = commandLine.TryGetKeyValue("LogFile");
      }
      else
      {
        logFile = ConfigurationManager.AppSettings["LogFile"];
        if (logFile == null)
          return;
      }

      var logLevel = commandLine.IsKeyDefined("LogLevel")
              ? commandLine.TryGetKeyValue("LogLevel")
              : ConfigurationManager.AppSettings["LogLevel"];

      DotCoverLoggerInitializer.Initialize(entryPointName, commandLine.StartupDirectory, null, logFile, logLevel);
    }
  }
}
