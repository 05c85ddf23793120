/*
 * Turns the snapshots gathered by a coverage session into the final output. Process fails on
 * recorded errors or on zero snapshots and warns about abnormal termination. PostProcess then
 * takes one of four paths: complement and then report or save, report only, save a single
 * snapshot, or merge straight into the output file. Session snapshots and temporary merge files
 * are deleted at the end unless KeepIntermediateData is set, and failures surface as
 * CommandExecutionException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.Progress;
using JetBrains.Profiler.Profile.WindowsHost.MeasureProfile;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Report;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.DataAccess;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.SnapshotOperations;
using JetBrains.Profiler.Snapshot.Interface.Storage;
using JetBrains.Profiler.Util.IO;
using JetBrains.Threading;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal class CoverageResultsProcessor
  {
    [NotNull] private readonly CommandExecutionContext myContext;
    /// <summary>
    /// When the instance service ran, abnormal termination is reported at Normal status instead of
    /// as a warning.
    /// </summary>
    private readonly bool myInstanceServiceWasStarted;
    [NotNull] private readonly IParameter<FileSystemPath> myOutput;
    [NotNull] private readonly IParameter<bool> myKeepIntermediateData;
    [NotNull] private readonly SnapshotComplementer mySnapshotComplementer;
    [NotNull] private readonly ReportBuilder myReportBuilder;

    public CoverageResultsProcessor([NotNull] CommandExecutionContext context,
      [NotNull] IParametersBag bag, bool reportIsOptional, bool instanceServiceWasStarted)
    {
      myContext = context;
      myInstanceServiceWasStarted = instanceServiceWasStarted;
      myKeepIntermediateData = new BoolParameter(bag, "KeepIntermediateData");
      mySnapshotComplementer = new SnapshotComplementer(context, bag);
      myReportBuilder = new ReportBuilder(context, bag, reportIsOptional);
      // The output parameter is read only when no report is built; every PostProcess path that
      // uses myOutput runs only when WantToBuildReports is false, so it is never read while null.
      if (myReportBuilder.WantToBuildReports)
        return;

      myOutput = new OutputParameter(bag, context.PathConverter);
      // The output directory is created here, at construction time, before the session runs.
      myOutput.EnsureDirectoryExists();
    }

    /// <summary>
    /// Per-test collection follows the report options; CoverCommand passes this value to the
    /// profiler argument processor.
    /// </summary>
    public bool CollectPerTest => myReportBuilder.CollectPerTest;

    public void Process([NotNull] ICoverageResults coverageResults, [NotNull] IWorkspace workspace,
      [NotNull] CoverageFilterSet coverageFilters, [NotNull] AttributeFilterSet attributeFilters, FileSystemPath tempDir)
    {
      // Errors are checked first, so a session that has both errors and snapshots still fails.
      if (coverageResults.Errors.Length != 0)
        throw new CommandExecutionException("Coverage session finished with errors: " + StringUtil.Join(coverageResults.Errors, "; "));

      // Compared with false, so a null flag, where no embedded log was validated, produces no
      // message.
      if (coverageResults.GracefulFinishAccordingToLog == false)
      {
        myContext.MessageWriter.WriteStatusMessage(
          myInstanceServiceWasStarted ? Status.Normal : Status.Warning,
          "Abnormal application termination detected. Please see log file for more details.");
      }

      // Checked after the errors, so this message appears only for a session that reported no
      // error alerts.
      if (coverageResults.Snapshots.Length == 0)
        throw new CommandExecutionException("Coverage session finished but no snapshots were created");

      myContext.MessageWriter.WriteInternalMessage("Index files: " + StringUtil.Join(coverageResults.Snapshots.Select(s => s.FullPath), ", "));

      PostProcess(coverageResults.Snapshots, workspace, coverageFilters, attributeFilters, tempDir);
    }

    private void PostProcess(FileSystemPath[] snapshots, IWorkspace workspace, CoverageFilterSet coverageFilters,
      AttributeFilterSet attributeFilters, FileSystemPath tempDir)
    {
      myContext.MessageWriter.WriteStatusMessage(Status.Normal, "Coverage results post-processing started");
      try
      {
        // Defaults to false, so intermediate files are deleted unless the parameter asks to keep
        // them.
        bool keepIntermediateData = myKeepIntermediateData.GetValueSafe(false);
        var snapshotManager = myContext.ComponentContainer.GetComponent<ICoverageSnapshotManager>();
        // Starts with the session's own snapshots, so the finally block deletes those as well;
        // CreateTempSnapshot appends each temporary merge target.
        var tempSnapshots = new List<FileSystemPath>().AddRangeFluent(snapshots);
        FileSystemPath CreateTempSnapshot()
        {
          tempSnapshots.Add(TempUtil.CreateSpecificTempFile(tempDir, "ssm"));
          return tempSnapshots.Last();
        }
        try
        {
          if (mySnapshotComplementer.WantToComplementSnapshot)
          {
            FileSystemPath completingSnapshot;
            // A single snapshot is complemented in place; two or more are first merged into a new
            // temp file.
            if (snapshots.Length == 1)
              completingSnapshot = snapshots[0];
            else
            {
              completingSnapshot = CreateTempSnapshot();
              // Merges with mergeToSingleFile set to false, unlike the report and output merges
              // further down.
              MergeSnapshots(workspace, snapshots, false, keepIntermediateData, tempDir, completingSnapshot);
            }
            mySnapshotComplementer.Complement(completingSnapshot, coverageFilters, attributeFilters);
            if (myReportBuilder.WantToBuildReports)
              myReportBuilder.BuildReports(completingSnapshot);
            else
              SaveSnapshotToOutput(snapshotManager, completingSnapshot);
          }
          else if (myReportBuilder.WantToBuildReports)
          {
            FileSystemPath mergedSnapshot;
            if (snapshots.Length == 1)
              mergedSnapshot = snapshots[0];
            else
            {
              // As in the complement branch, a single snapshot is used directly, and several are
              // merged into a temp file that is later deleted.
              mergedSnapshot = CreateTempSnapshot();
              MergeSnapshots(workspace, snapshots, true, keepIntermediateData, tempDir, mergedSnapshot);
            }
            myReportBuilder.BuildReports(mergedSnapshot);
          }
          else if (snapshots.Length == 1)
            SaveSnapshotToOutput(snapshotManager, snapshots[0]);
          else
            MergeSnapshots(workspace, snapshots, true, keepIntermediateData, tempDir, myOutput.Value);
        }
        finally
        {
          // Runs even when a step throws, so session and temp files are removed after failures
          // too.
          if (!keepIntermediateData)
          {
            foreach (FileSystemPath temporarySnapshot in tempSnapshots)
              snapshotManager.TryDelete(new FileSystemStorageDescriptor(temporarySnapshot));
          }
        }
      }
      catch (CommandExecutionException)
      {
        // Already carries a specific message, so it is rethrown as is instead of becoming the
        // generic post-processing failure.
        throw;
      }
      catch (Exception exception)
      {
        throw new CommandExecutionException("Coverage results post-processing failed", exception);
      }

      myContext.MessageWriter.WriteStatusMessage(Status.Normal, "Coverage results post-processing finished");
    }

    private void MergeSnapshots(IWorkspace workspace, IEnumerable<FileSystemPath> snapshots, bool mergeToSingleFile,
      bool keepIntermediateData, FileSystemPath tempDir, FileSystemPath mergeResult)
    {
      // The merger takes plain path strings, so the paths are materialized once here.
      var snapshotsArray = snapshots.Select(s => s.FullPath).ToArray();

      myContext.MessageWriter.WriteStatusMessage(Status.Normal, "Merging snapshots");
      try
      {
        var snapshotMerger = workspace.GetComponent<ISnapshotMerger>();
        // Source snapshots are removed by the merge itself unless intermediate data is kept, and
        // at most five are merged at once.
        var options = new MergeOptions
        {
          MergeType = MergeType.InMemory,
          MetadataMappingMode = MetadataMappingMode.Auto,
          RemoveSourceSnapshots = !keepIntermediateData,
          MaxNumberOfSnapshotsToBeMergedSimultaneously = 5,
          MergeToSingleFile = mergeToSingleFile
        };
        // The merge is waited on with TimeSpan.MaxValue as the timeout, so no practical time limit
        // applies.
        JetDispatcher.RunOrSleep(
          snapshotMerger.Merge(snapshotsArray, mergeResult.FullPath, options, tempDir.FullPath, NullProgressId.Instance),
          TimeSpan.MaxValue, default(OnWaitTimeout));
      }
      catch (AggregateException e)
      {
        // Uses the innermost exception as the cause, so the message shows the real failure instead
        // of the aggregate wrapper.
        throw new CommandExecutionException("Snapshots merging failed", e.GetBaseException());
      }
      catch (Exception e)
      {
        throw new CommandExecutionException("Snapshots merging failed", e);
      }

      myContext.MessageWriter.WriteStatusMessage(Status.Normal, "Snapshots merging finished");
    }

    private void SaveSnapshotToOutput(ICoverageSnapshotManager snapshotManager, FileSystemPath snapshot)
    {
      myContext.MessageWriter.WriteStatusMessage(Status.Normal, "Saving snapshot");
      try
      {
        // The source snapshot is copied to the output path; it is still in tempSnapshots, so
        // PostProcess deletes it afterwards unless intermediate data is kept.
        snapshotManager.SaveAs(new FileSystemStorageDescriptor(snapshot), new FileSystemStorageDescriptor(myOutput.Value),
          NullProgressIndicator.Create());
      }
      catch (Exception e)
      {
        throw new CommandExecutionException("Snapshot saving failed", e);
      }

      myContext.MessageWriter.WriteStatusMessage(Status.Normal, "Snapshot saving finished");
    }
  }
}
