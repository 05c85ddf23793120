/*
 * Runs the cover, report and delete commands as one command, chained through a single temporary
 * file path. Validate reserves the path and writes it into the bag as the cover output, the report
 * source and the delete source, then validates each sub-command against that shared context.
 * Execute relies on those values, so Validate must run first.
 */
using System;
using System.IO;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Report;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Delete;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Analyze
{
  internal class AnalyzeCommand : ConsoleCommandBase
  {
    private readonly IConsoleCommand myCoverCommand = new CoverCommand();
    private readonly IConsoleCommand myReportCommand = new ReportCommand();
    private readonly IConsoleCommand myDeleteCommand = new DeleteCommand();

    public AnalyzeCommand() : base("analyze", "a", new HelpResource("AnalyzeCommandHelp.txt"), true, "analyse")
    {
    }

    public override void Validate(CommandExecutionContext context)
    {
      string intermediateFile;
      try
      {
        // GetTempFileName creates an empty file. Deleting it right away leaves only a fresh name,
        // which the cover step then writes to.
        intermediateFile = Path.GetTempFileName();
        File.Delete(intermediateFile);
      }
      catch (Exception e)
      {
        throw new CommandExecutionException("Failed to create intermediate file name", e);
      }

      context.MessageWriter.WriteInternalMessage("Intermediate file for the 'analyze' command: {0}", intermediateFile);
      
      // SetValue replaces any existing entry, so these three keys override whatever the user gave
      // for them.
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

      // When the keep-intermediate-data parameter is present, delete is skipped and the temporary
      // file stays on disk after the report.
      if (!context.HasParameter(CoverCommand.KeepIntermediateDataParameterNames))
      {
        myDeleteCommand.Execute(context);
      }
    }
  }
}
