namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands
{
  /// <summary>
  /// Message output status
  /// </summary>
  internal enum Status
  {
    /// <summary>
    /// Normal message
    /// </summary>
    Normal,

    /// <summary>
    /// Warning
    /// </summary>
    Warning,

    /// <summary>
    /// Error
    /// </summary>
    Error
  }
}
