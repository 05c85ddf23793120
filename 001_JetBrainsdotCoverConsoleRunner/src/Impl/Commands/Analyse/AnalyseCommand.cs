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
    /// The steps run in sequence with no try/finally. If cover or report throws, the delete step
    /// never runs and the intermediate file stays on disk.
    /// </summary>
    public void Execute()
    {
      myCoverCommand.Execute();
      myReportCommand.Execute();
      myDeleteCommand.Execute();
    }
  }
}
