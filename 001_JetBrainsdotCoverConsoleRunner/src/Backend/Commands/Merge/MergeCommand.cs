/*
 * Merges the coverage snapshots matched by Sources into one output snapshot file. The constructor
 * reads MergeType, Output, Sources and the optional TempDir. It requires Sources, creates the
 * output directory, and checks that TempDir exists when one is given. Execute checks that at least
 * one matched file exists and that every match is a real file. It then opens a transient workspace
 * and gets the merger, progress tracker and lifetime from it. It binds a progress indicator whose
 * step names are echoed to the console. Finally it starts the merge task and blocks until it ends.
 * Merge failures surface as a CommandExecutionException.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.Progress;
using JetBrains.DataFlow;
using JetBrains.dotCover.ClientCore.Workspaces.Model;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.SnapshotOperations;
using JetBrains.Lifetimes;
using JetBrains.Threading;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Merge
{
    internal class MergeCommand : IConsoleCommand
    {
        private readonly CommandExecutionContext myContext;
        private readonly IParameter<MergeType> myMergeType;
        private readonly IParameter<FileSystemPath> myOutput;
        private readonly AntPathPatternsParameter mySources;
        /// <summary>
        /// Optional; when unset, an empty path is passed to the merger as the temp directory.
        /// </summary>
        private readonly IParameter<FileSystemPath> myTempDir;

        public MergeCommand([NotNull] CommandExecutionContext context, [NotNull] IParametersBag bag)
        {
            myContext = context;
            myMergeType = new SingleValueEnumParameter<MergeType>(bag, "MergeType");
            myOutput = new OutputParameter(bag, context.PathConverter);
            mySources = new SourcesParameter(bag, context.PathConverter);
            myTempDir = new TempDirParameter(bag, context.PathConverter);
            mySources.ValidateHasValue();
            myOutput.EnsureDirectoryExists();
            if (myTempDir.HasValue)
            {
                myTempDir.ValidateDirectoryExists();
            }
        }

        public void Execute()
        {
            // Synchronous merging is used when MergeType is not given.
            var mergeType = myMergeType.GetValueSafe(MergeType.Synchronous);
            var sourcesFiles = mySources.GetMatchingFiles();

            if (sourcesFiles.Count == 0)
            {
                throw new CommandExecutionException(
                    $"Could not find any file matching the pattern specified in '{mySources.ParameterName}' parameter");
            }

            // All files are checked before the workspace is created, so a missing file fails fast
            // without starting a merge.
            foreach (var sourcesFile in sourcesFiles)
            {
                if (!sourcesFile.ExistsFile)
                {
                    throw new CommandExecutionException($"File does not exist: {sourcesFile.FullPath}");
                }
            }

            // The workspace supplies the merger and the lifetime that the progress subscription
            // below is bound to; the using block disposes it after success or failure.
            using (var workspace = new TransientWorkspace(myContext.ComponentContainer.GetComponent<IWorkspaceFactory>()))
            {
                myContext.MessageWriter.WriteStatusMessage(Status.Normal,
                    $"Snapshot merging started. Source snapshots number: {sourcesFiles.Count}");
                try
                {
                    var merger = workspace.GetComponent<ISnapshotMerger>();
                    var progressTracker = workspace.GetComponent<IWorkspaceProgressTracker>();
                    var workspaceLifetime = workspace.GetComponent<Lifetime>();
                    var progressIndicator = new ProgressIndicator(workspaceLifetime);
                    progressIndicator.Name.SetValue("Merge");
                    // Only non-empty new step names are printed, so clearing the step name
                    // produces no blank console lines.
                    progressIndicator.StepName.Change.Advise_HasNew(workspaceLifetime, message =>
                    {
                        if (!string.IsNullOrEmpty(message.New))
                        {
                            myContext.MessageWriter.WriteDirectMessage(message.New);
                        }
                    });
                    // The returned id is handed to Merge so the merger reports progress through
                    // this indicator.
                    var progressId = progressTracker.CreateAndBindProgress(workspaceLifetime, progressIndicator);

                    // Source snapshots are kept, at most 5 are merged at the same time, and the
                    // result is written to a single file at the output path.
                    var mergingTask = merger.Merge(sourcesFiles.Select(f => f.FullPath).ToArray(), myOutput.Value.FullPath,
                        new MergeOptions
                        {
                            MergeType = mergeType,
                            MetadataMappingMode = MetadataMappingMode.RebuildMappingIfInconsistent,
                            RemoveSourceSnapshots = false,
                            MaxNumberOfSnapshotsToBeMergedSimultaneously = 5,
                            MergeToSingleFile = true
                        }, myTempDir.GetValueSafe(FileSystemPath.Empty).FullPath, progressId);

                    // Waits with no effective timeout (TimeSpan.MaxValue), so the command returns
                    // only when the merge task completes or fails.
                    JetDispatcher.RunOrSleep(mergingTask, TimeSpan.MaxValue, OnWaitTimeout.ThrowException);
                }
                catch (AggregateException exception) // Exception from the task
                {
                    throw new CommandExecutionException("Failed to merge snapshots", exception.GetBaseException());
                }
                catch (Exception exception) // Exception from Merge method
                {
                    throw new CommandExecutionException("Failed to merge snapshots", exception);
                }

                // Reached only after a successful merge, since every failure above is rethrown.
                myContext.MessageWriter.WriteStatusMessage(Status.Normal, "Snapshot merging finished");
            }
        }
    }
}
