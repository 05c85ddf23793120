using JetBrains.dotCover.ConsoleRunner.Commands;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Analyse
{
  /// <summary>
  /// 'analyse' command implementation.
  /// </summary>
  /// <remarks>
  /// Performs coverage of an executable and then produces a report from the coverage data.
  /// </remarks>
  internal class AnalyseCommand : IValidatedCommand
  {
    private readonly IValidatedCommand myCoverCommand;
    private readonly IValidatedCommand myReportCommand;
    private readonly IValidatedCommand myDeleteCommand;

    public AnalyseCommand(
      IValidatedCommand coverCommand, 
      IValidatedCommand reportCommand, 
      IValidatedCommand deleteCommand)
    {
      myCoverCommand = coverCommand;
      myReportCommand = reportCommand;
      myDeleteCommand = deleteCommand;
    }

    /// <summary>
    /// The steps run in sequence. Once cover has written the coverage data, the delete step runs
    /// even if report throws, so that data does not stay on disk; a cover step that throws has
    /// written none.
    /// </summary>
    public void Execute()
    {
      myCoverCommand.Execute();
      try
      {
        myReportCommand.Execute();
      }
      finally
      {
        myDeleteCommand.Execute();
      }
    }
  }
}
