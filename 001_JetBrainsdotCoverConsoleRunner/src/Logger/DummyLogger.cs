namespace JetBrains.dotCover.ConsoleRunner.Logger
{
  /// <summary>
  /// Dummy logger.
  /// Doesn't bypass any messages anywhere.
  /// </summary>
  public class DummyLogger : ILogger
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DummyLogger"/> class.
    /// </summary>
    private DummyLogger()
    {
    }

    /// <summary>
    /// The logger singleton instance.
    /// </summary>
    public static ILogger Instance = new DummyLogger();

    /// <summary>
    /// Log message into logger. Message is not an error.
    /// </summary>
    /// <param name="message">The message.</param>
    public void LogMessage(string message)
    {
    }

    /// <summary>
    /// Logs the error.
    /// </summary>
    /// <param name="errorKind">Error kind.</param>
    /// <param name="message">The message.</param>
    public void LogError(ErrorKind errorKind, string message)
    {
    }
  }
}
