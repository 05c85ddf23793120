/*
 * Writes the paths of all files that make up the matched coverage snapshots to an output file, one
 * path per line. The constructor requires Sources and creates the output file's directory. Execute
 * then checks every matching file: it must exist and must be a snapshot. It gathers the manager's
 * file lists and writes them only after every check has passed. A bad source therefore stops the
 * command before the output file is opened.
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

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.List
{
    internal class ListCommand : IConsoleCommand
    {
        private readonly CommandExecutionContext myContext;
        private readonly AntPathPatternsParameter mySources;
        private readonly IParameter<FileSystemPath> myOutput;

        public ListCommand([NotNull] CommandExecutionContext context, [NotNull] IParametersBag bag)
        {
            myContext = context;
            mySources = new SourcesParameter(bag, context.PathConverter);
            myOutput = new OutputParameter(bag, context.PathConverter);
            mySources.ValidateHasValue();
            // Creates the output file's directory up front, so the later StreamWriter only has to
            // create the file itself.
            myOutput.EnsureDirectoryExists();
        }

        public void Execute()
        {
            var coverageSnapshotManager = myContext.ComponentContainer.GetComponent<ICoverageSnapshotManager>();
            var files = new List<string>();
            var sourcesFiles = mySources.GetMatchingFiles();

            // An empty match is treated as an error rather than producing an empty list file.
            if (sourcesFiles.Count == 0)
            {
                throw new CommandExecutionException(
                    $"Could not find any file matching the pattern specified in '{mySources.ParameterName}' parameter");
            }

            foreach (var sourcesFile in sourcesFiles)
            {
                // Unlike the delete command, a missing matched file is an error here rather than
                // being skipped.
                if (!sourcesFile.ExistsFile)
                {
                    throw new CommandExecutionException($"File does not exist: {sourcesFile.FullPath}");
                }

                var storage = new FileSystemStorageDescriptor(sourcesFile);

                if (!coverageSnapshotManager.IsCoverageSnapshot(storage))
                {
                    throw new CommandExecutionException(
                        $"Specified source \"{sourcesFile}\" is not a coverage snapshot");
                }

                // Files from all snapshots are appended in source order; duplicates across
                // snapshots are not removed.
                files.AddRange(coverageSnapshotManager.ListFiles(storage));
            }

            try
            {
                // The output file is overwritten if it exists; any write failure is wrapped with
                // the target path.
                using (var writer = new StreamWriter(myOutput.Value.FullPath))
                {
                    foreach (var file in files)
                    {
                        writer.WriteLine(file);
                    }
                }
            }
            catch (Exception exception)
            {
                throw new CommandExecutionException(
                    $"Failed to write list of snapshot files to \"{myOutput.Value}\"", exception);
            }
        }
    }
}
