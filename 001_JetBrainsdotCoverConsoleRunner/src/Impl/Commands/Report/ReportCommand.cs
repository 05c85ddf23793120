/*
 * Builds a coverage report file from one snapshot. Execute runs DoExecute through the context's
 * ShellExecutor. DoExecute expands the source descriptor into index files, requires at least one,
 * and ensures the output directory exists. It then loads a coverage model from the first index
 * file and lets the IReportBuilder chosen by the descriptor write the report. Start and finish go
 * to the console and the log, and each failure becomes a CommandExecutionException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.Progress;
using JetBrains.ComponentModel;
using JetBrains.dotCover.ConsoleRunner.Commands;
using JetBrains.dotCover.CoverageModel;
using JetBrains.dotCover.CoverageModel.Comparers;
using JetBrains.dotCover.Reporting.Interface;
using JetBrains.Profiler.Snapshot.Interface.Storage;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Report
{
  internal class ReportCommand : IValidatedCommand
  {
    private readonly ICommandExecutionContext myContext;
    private readonly bool myIncludeEnvironmentSpecificInfo;
    private readonly string myOutputFile;
    private readonly IReportBuilder myReportBuilder;
    private readonly string mySourceDescriptor;

    public ReportCommand(ICommandExecutionContext context,
                         IReportBuilder reportBuilder,
                         string sourceDescriptor,
                         string outputFile, 
                         bool includeEnvironmentSpecificInfo)
    {
      myContext = context;
      mySourceDescriptor = sourceDescriptor;
      myIncludeEnvironmentSpecificInfo = includeEnvironmentSpecificInfo;
      myReportBuilder = reportBuilder;
      myOutputFile = outputFile;
    }

    #region IValidatedCommand Members
    /// <summary>
    /// The work runs inside the executor because the coverage model manager is taken from the
    /// container the executor supplies.
    /// </summary>
    public void Execute()
    {
      myContext.ShellExecutor(DoExecute);
    }
    #endregion

    private void DoExecute(IComponentContainer componentContainer)
    {
      IEnumerable<string> indexFiles;
      try
      {
        indexFiles = SnapshotFilesEnumerationUtil.GetIndexFiles(mySourceDescriptor);
      }
      catch (Exception ex)
      {
        throw new CommandExecutionException("Failed to obtain source files for the 'report' command", ex);
      }

      // With three index files, for example, the count is 3, a note is logged and only the first
      // file is reported. With zero files the command stops here.
      var indexFilesCount = indexFiles.Count();
      if (indexFilesCount == 0)
        throw new CommandExecutionException("Report source descriptor doesn't refer to any snapshots");
      if (indexFilesCount > 1)
        Logger.LogMessage("Report source descriptor refers to more than one snapshot. Only the first one will be taken into account.");

      FileNameUtil.EnsureDirectoryExists(myOutputFile,
                                         (e, directoryName) =>
                                         { throw new CommandExecutionException(string.Format("'report' command failed to create output directory '{0}'", directoryName), e); });

      var fileDescriptor = new FileSystemStorageDescriptor(indexFiles.First());
      var message = string.Format("Report generation started [{0}]", DateTime.Now);
      Console.WriteLine(message);
      Logger.LogMessage(message);
      try
      {
        // The model is disposed when the using block ends, which is after the builder has finished
        // reading it.
        using (var coverageModel = componentContainer.
                 GetComponent<ICoverageModelManager>().
                 CreateModel(fileDescriptor, NullProgressIndicator.Instance, false))
        {
          coverageModel.Comparer = NodeCoverageComparer.Ascending;
          // The builder supplies its own parameter object, which is then pointed at the output
          // file and given the environment-info flag.
          var fileBasedReportParameters = myReportBuilder.CreateFileBasedReportParameters();
          fileBasedReportParameters.FileName = myOutputFile;
          fileBasedReportParameters.IncludeEnvironmentSpecificInfo = myIncludeEnvironmentSpecificInfo;
          myReportBuilder.BuildReport(fileBasedReportParameters,
                                      coverageModel,
                                      NullProgressIndicator.Instance);
        }
      }
      catch (Exception ex)
      {
        // Any failure in model creation or report building is rethrown here, with the original
        // kept as the inner exception.
        throw new CommandExecutionException("Failed to build report", ex);
      }

      message = string.Format("Report generation finished [{0}]", DateTime.Now);
      Console.WriteLine(message);
      Logger.LogMessage(message);
    }
  }
}
