/*
 * Runs coverage, report generation and cleanup as one command by chaining three sub-commands
 * through a shared temporary file. Validate picks a temp path, stores it in the parameter bag for
 * all three steps, then validates each sub-command against that context. Execute runs cover then
 * report on the same context and deletes the file unless the keep-intermediate parameter is given.
 */
using System;
using System.IO;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Delete;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Report;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Analyse
{
  internal class AnalyseCommand : ConsoleCommandBase
  {
    private readonly IConsoleCommand myCoverCommand = new CoverCommand();
    private readonly IConsoleCommand myReportCommand = new ReportCommand();
    private readonly IConsoleCommand myDeleteCommand = new DeleteCommand();

    public AnalyseCommand()
      : base("analyse", "a", new HelpResource("AnalyseCommandHelp.txt"), true)
    {
    }

    public override void Validate(CommandExecutionContext context)
    {
      string intermediateFile;
      try
      {
        // GetTempFileName creates an empty file, so it is deleted at once, leaving only a unique
        // unused path.
        intermediateFile = Path.GetTempFileName();
        File.Delete(intermediateFile);
      }
      catch (Exception ex)
      {
        throw new CommandExecutionException("Failed to create intermediate file name", ex);
      }

      context.MessageWriter.WriteInternalMessage("Intermediate file for the 'analyse' command: {0}", intermediateFile);

      // The same path is the cover output, report source and delete source, linking the three
      // steps.
      context.ParametersBag.SetValue("CoverOutput", intermediateFile, ParameterOrigin.CommandLine);
      context.ParametersBag.SetValue("ReportSource", intermediateFile, ParameterOrigin.CommandLine);
      context.ParametersBag.SetValue("DeleteSource", intermediateFile, ParameterOrigin.CommandLine);

      myCoverCommand.Validate(context);
      myReportCommand.Validate(context);
      myDeleteCommand.Validate(context);
    }

    public override void Execute(CommandExecutionContext context)
    {
      myCoverCommand.Execute(context);
      myReportCommand.Execute(context);

      // With the keep-intermediate parameter present, the delete step is skipped and the file
      // stays on disk.
      if (!context.HasParameter(CoverCommand.KeepIntermediateDataParameterNames))
      {
        myDeleteCommand.Execute(context);
      }
    }
  }
}
