using System;
using JetBrains.Diagnostics;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.Shared.Logging
{
  /// <summary>Hands out the platform's named loggers to components.</summary>
  public interface ILoggerProvider
  {
    ILogger GetLogger(Type type);
  }

  public class LoggerProvider : ILoggerProvider
  {
    public ILogger GetLogger(Type type) => Logger.GetLogger(type);
  }

  /// <summary>Points the platform logger at the log file of an entry point.</summary>
  public static class DotCoverLoggerInitializer
  {
    /// <summary>
    /// Without a file the log goes to "&lt;entry point&gt;.log" in the folder given, else in the startup
    /// folder; the level is INFO unless one is named.
    /// </summary>
    public static void Initialize(string entryPointName, FileSystemPath startupDirectory, FileSystemPath logDirectory,
      string logFile, string logLevel)
    {
      var level = string.IsNullOrEmpty(logLevel)
        ? LoggingLevel.INFO
        : (LoggingLevel) Enum.Parse(typeof(LoggingLevel), logLevel, true);
      var file = logFile ?? (logDirectory ?? startupDirectory).Combine(entryPointName.Replace(' ', '_') + ".log").FullPath;
      LogManager.Instance.SetConfig(new XmlLogConfigModel { LogFile = file, Level = level }, false);
      Logger.GetLogger("Main").Info($"{entryPointName} log started");
    }
  }
}
