// Stand-in for the vendor's platform logger: named loggers that write to one log file once a
// configuration names it, and to nothing before that.
using System;
using System.IO;
using JetBrains.Diagnostics;
using JetBrains.Util.Logging;

namespace JetBrains.Diagnostics
{
  public enum LoggingLevel
  {
    OFF,
    FATAL,
    ERROR,
    WARN,
    INFO,
    VERBOSE,
    TRACE
  }
}

namespace JetBrains.Util
{
  public interface ILogger
  {
    bool IsEnabled(LoggingLevel level);
    void Log(LoggingLevel level, string message, Exception exception = null);
  }

  public static class LoggerEx
  {
    public static void Info(this ILogger logger, string message, params object[] args) =>
      Write(logger, LoggingLevel.INFO, message, args);

    public static void Warn(this ILogger logger, string message, params object[] args) =>
      Write(logger, LoggingLevel.WARN, message, args);

    public static void Verbose(this ILogger logger, string message, params object[] args) =>
      Write(logger, LoggingLevel.VERBOSE, message, args);

    public static void Error(this ILogger logger, string message, params object[] args) =>
      Write(logger, LoggingLevel.ERROR, message, args);

    public static void Error(this ILogger logger, Exception exception) =>
      logger.Log(LoggingLevel.ERROR, exception.Message, exception);

    public static void LogExceptionSilently(this ILogger logger, Exception exception) =>
      logger.Log(LoggingLevel.WARN, exception.Message, exception);

    public static void Trace(this ILogger logger, string message, params object[] args) =>
      Write(logger, LoggingLevel.TRACE, message, args);

    /// <summary>Runs the action; an exception it throws is logged and goes no further.</summary>
    public static void CatchSilent(this ILogger logger, Action action)
    {
      try { action(); }
      catch (Exception e) { logger.LogExceptionSilently(e); }
    }

    /// <summary>Runs the action; an exception it throws is dropped.</summary>
    public static void CatchIgnore(this ILogger logger, Action action)
    {
      try { action(); }
      catch (Exception) { }
    }

    public static void LogAggregatedException(this ILogger logger, AggregateException exception)
    {
      if (exception == null) return;
      foreach (var inner in exception.Flatten().InnerExceptions)
        logger.Error(inner);
    }

    private static void Write(ILogger logger, LoggingLevel level, string message, object[] args)
    {
      if (!logger.IsEnabled(level)) return;
      logger.Log(level, args == null || args.Length == 0 ? message : string.Format(message, args));
    }
  }
}

namespace JetBrains.Util.Logging
{
  /// <summary>What the log configuration holds: the file and the most detailed level written.</summary>
  public class XmlLogConfigModel
  {
    public string LogFile { get; set; }
    public LoggingLevel Level { get; set; } = LoggingLevel.INFO;
  }

  public class LogManager
  {
    private readonly object myLock = new object();
    private XmlLogConfigModel myConfig = new XmlLogConfigModel();

    public static LogManager Instance { get; } = new LogManager();

    public void SetConfig(XmlLogConfigModel config, bool append)
    {
      lock (myLock)
      {
        myConfig = config;
        if (!append && config.LogFile != null)
        {
          Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(config.LogFile)));
          File.WriteAllText(config.LogFile, string.Empty);
        }
      }
    }

    public bool IsFileLoggingEnabled => myConfig.LogFile != null && myConfig.Level != LoggingLevel.OFF;

    public string LogFile => myConfig.LogFile;

    internal bool IsEnabled(LoggingLevel level) => IsFileLoggingEnabled && level <= myConfig.Level;

    internal void Write(string category, LoggingLevel level, string message, Exception exception)
    {
      lock (myLock)
      {
        if (!IsEnabled(level)) return;
        var line = $"{DateTime.Now:HH:mm:ss.fff} |{level.ToString()[0]}| {category} | {message}";
        if (exception != null) line += Environment.NewLine + exception;
        File.AppendAllText(myConfig.LogFile, line + Environment.NewLine);
      }
    }
  }

  public static class Logger
  {
    private sealed class NamedLogger : ILogger
    {
      public NamedLogger(string category) { Category = category; }
      public string Category { get; }
      public bool IsEnabled(LoggingLevel level) => LogManager.Instance.IsEnabled(level);
      public void Log(LoggingLevel level, string message, Exception exception = null) =>
        LogManager.Instance.Write(Category, level, message, exception);
    }

    private static readonly ILogger ourRoot = GetLogger("Root");

    public static ILogger GetLogger(string category) => new NamedLogger(category);

    public static ILogger GetLogger(Type type) => new NamedLogger(type.Name);

    public static bool IsFileLoggingEnabled => LogManager.Instance.IsFileLoggingEnabled;

    public static string LogFileName => LogManager.Instance.LogFile;

    public static void CatchIgnore(Action action) => ourRoot.CatchIgnore(action);

    public static void LogError(string message, params object[] args) => ourRoot.Error(message, args);

    public static void LogException(Exception exception) => ourRoot.Error(exception);
  }
}
