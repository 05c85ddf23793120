/*
 * Deletes coverage snapshots matched by the Sources pattern, together with every file the snapshot
 * manager lists for each of them. Execute works in two passes. First it validates and gathers
 * files, failing on any matching file that is not a snapshot before anything is deleted. Then it
 * deletes the gathered files one by one, logging each failure and reporting a single error at the
 * end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;
using JetBrains.Profiler.Snapshot.Interface.Storage;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Delete
{
    internal class DeleteCommand : IConsoleCommand
    {
        private readonly CommandExecutionContext myContext;
        private readonly AntPathPatternsParameter mySources;

        public DeleteCommand(CommandExecutionContext context, [NotNull] IParametersBag bag)
        {
            myContext = context;
            mySources = new SourcesParameter(bag, context.PathConverter);
            // Fails at construction when Sources is missing, so Execute always has a pattern to
            // expand.
            mySources.ValidateHasValue();
        }

        public void Execute()
        {
            var coverageSnapshotManager = myContext.ComponentContainer.GetComponent<ICoverageSnapshotManager>();
            var filesToDelete = new List<string>();

            foreach (var file in mySources.GetMatchingFiles())
            {
                // Matches that don't exist as files are skipped silently here, unlike the list and
                // merge commands, which fail on them.
                if (file.ExistsFile)
                {
                    var storage = new FileSystemStorageDescriptor(file);
                    if (!coverageSnapshotManager.IsCoverageSnapshot(storage))
                    {
                        throw new CommandExecutionException(
                            $"Specified source \"{file}\" is not a coverage snapshot");
                    }

                    filesToDelete.AddRange(coverageSnapshotManager.ListFiles(storage));
                }
            }

            // Every path was gathered before this loop, so a non-snapshot source stops the command
            // with nothing deleted.
            var hasErrors = false;
            foreach (var file in filesToDelete)
            {
                try
                {
                    myContext.MessageWriter.WriteInternalMessage("Deleting file \"{0}\"...", file);
                    File.Delete(file);
                }
                catch (Exception exception)
                {
                    // The loop continues after a failure so the remaining files are still
                    // attempted; the flag turns all failures into one exception after the loop.
                    hasErrors = true;
                    myContext.MessageWriter.WriteInternalMessage("Failed to delete file \"{0}\"", file);
                    myContext.MessageWriter.WriteInternalException(exception);
                }
            }

            if (hasErrors)
            {
                throw new CommandExecutionException("Failed to delete snapshot files");
            }
        }
    }
}
