/*
 * Defines the error categories and the two-method logging contract that runner code uses to report
 * plain messages and classified failures.
 */
namespace JetBrains.dotCover.ConsoleRunner.Logger
{
  public enum ErrorKind
  {
    ParametersNotSpecified,
    UnknownCommand,
    CommandParametersNotSpecified,
    SourceFileDoesntExist,
    FailedToReadSourceFile,
    FailedToWriteResultingFile,
    OutputNotSpecified,
    ExecutableNotSpecified,
    ExecutableDoesntExist,
    CoverageFailed,
    UnhandledException,
    UnknownHelpArgument,
    SourceNotSpecified,
    MergingFailed,
    SnapshotListIsEmpty,
    ReportFailed,
    ListFailed,
    DeleteFailed,
    NoSnapshotsCreated,
    FailedToWriteHelpToFile,
    CommandDoesntHaveSampleXmlConfig,
  }

  public interface ILogger
  {
    void LogMessage (string message);
    /// <summary>
    /// ConsoleRunnerXmlUtil passes one kind per failure path and puts the file name in the message.
    /// </summary>
    void LogError (ErrorKind errorKind, string message);
  }
}
