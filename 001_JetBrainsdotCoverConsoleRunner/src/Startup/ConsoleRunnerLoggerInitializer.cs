/*
 * Turns logging on only when EnableLogging is true or LogFile is given. It then passes the
 * optional file path and LogLevel on to the shared logger initializer.
 */
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.Util;
using JetBrains.Util.Logging;
using LoggingLevel = JetBrains.Diagnostics.LoggingLevel;

namespace JetBrains.dotCover.ConsoleRunner.Startup
{
  internal static class ConsoleRunnerLoggerInitializer
  {
    private const string EnableLoggingKey = "EnableLogging";

    public static void Initialize(
      [NotNull] string entryPointName,
      [NotNull] IParametersBag parametersBag,
      [NotNull] FileSystemPath startupDirectory,
      [NotNull] PathConverter pathConverter)
    {
      // The empty XML log config is installed before the enable check, so it applies even when the
      // method returns early.
      LogManager.Instance.SetConfig(new XmlLogConfigModel(), false);

      var isEnabledParameter = new BoolParameter(parametersBag, EnableLoggingKey);
      var enableLogging = isEnabledParameter.GetValueSafe(false);

      var logFileParameter = new PathParameter(parametersBag, pathConverter, "LogFile");
      // Giving LogFile alone enables logging, even when EnableLogging is false.
      if (logFileParameter.HasValue)
        enableLogging = true;

      if (!enableLogging)
        return;

      var logLevelParameter = new SingleValueEnumParameter<LoggingLevel>(parametersBag, "LogLevel");
      // A missing LogFile or LogLevel is passed as null.
      DotCoverLoggerInitializer.Initialize(
        entryPointName, 
        startupDirectory,
        null,
        logFileParameter.HasValue ? logFileParameter.Value.FullPath : null,
        logLevelParameter.HasValue ? logLevelParameter.Value.ToString() : null);
    }
  }
}
