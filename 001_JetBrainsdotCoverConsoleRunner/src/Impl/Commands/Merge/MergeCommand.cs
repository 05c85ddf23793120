/*
 * Merges several coverage snapshots into one output snapshot. Execute hands DoExecute to the
 * context's ShellExecutor, which calls it with a component container. DoExecute expands each
 * source descriptor into index files, ensures the output directory exists, wraps every index path
 * in a FileSystemStorageDescriptor and passes them to the container's
 * ICoverageSnapshotMergeAssistant. Start time, source count and finish time go to both the console
 * and the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.Progress;
using JetBrains.ComponentModel;
using JetBrains.dotCover.ConsoleRunner.Commands;
using JetBrains.Profiler.Snapshot.Coverage.Interface;
using JetBrains.Profiler.Snapshot.Interface.Storage;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Merge
{
  internal class MergeCommand : IValidatedCommand
  {
    private readonly ICommandExecutionContext myContext;
    private readonly MergeType myMergeType;
    private readonly string myOutput;
    private readonly IEnumerable<string> mySourceFiles;
    private readonly string myTempDir;

    public MergeCommand(ICommandExecutionContext context,
                        IEnumerable<string> sourceFiles,
                        string output,
                        string tempDir, 
                        MergeType mergeType)
    {
      myContext = context;
      mySourceFiles = sourceFiles;
      myOutput = output;
      myTempDir = tempDir;
      myMergeType = mergeType;
    }

    #region IValidatedCommand Members
    public void Execute()
    {
      // DoExecute needs the component container, so it runs inside the executor rather than being
      // called directly.
      myContext.ShellExecutor(DoExecute);
    }
    #endregion

    private void DoExecute(IComponentContainer componentContainer)
    {
      var indexFiles = new List<string>();
      try
      {
        foreach (var sourceDescriptor in mySourceFiles)
          indexFiles.AddRange(SnapshotFilesEnumerationUtil.GetIndexFiles(sourceDescriptor));
      }
      catch (Exception ex)
      {
        throw new CommandExecutionException("Failed to obtain source files for the 'merge' command", ex);
      }

      // An empty result is rejected here, before any directory is created or the merge component
      // is fetched.
      if (indexFiles.Count == 0)
        throw new CommandExecutionException("Source descriptors for the 'merge' command do not contain any index files");

      // Creates the output's directory if needed; the callback rethrows any creation failure with
      // the directory name in the message.
      FileNameUtil.EnsureDirectoryExists(myOutput,
                                         (e, directoryName) =>
                                         { throw new CommandExecutionException(string.Format("'merge' command failed to create output descriptor directory '{0}'", directoryName), e); });

      // ToList builds the descriptors once, so the count printed below and the merge both work
      // from the same list.
      var fileDescriptors =
        indexFiles.Select(x => new FileSystemStorageDescriptor(x)).ToList();

      var message = string.Format("Snapshot merging started [{0}]", DateTime.Now);
      Console.WriteLine(message);
      Logger.LogMessage(message);
      message = string.Format("Source snapshots number: {0}", fileDescriptors.Count);
      Console.WriteLine(message);
      Logger.LogMessage(message);

      try
      {
        var mergeAssistant = componentContainer.GetComponent<ICoverageSnapshotMergeAssistant>();
        // The merge is told to clean up and gets the temp directory, which may be an empty string.
        // Messages go to the console and progress reporting is off. The two null arguments fill
        // the description-builder and context slots, and the literal 5 is passed through
        // unchanged.
        mergeAssistant.Merge(myMergeType,
                             fileDescriptors,
                             new FileSystemStorageDescriptor(myOutput),
                             CleanupPolicy.Cleanup,
                             null, // description builder
                             null, // context
                             5,
                             myTempDir,
                             Console.WriteLine,
                             NullProgressIndicator.Instance
          );
      }
      catch (Exception ex)
      {
        // The inner message is copied into the outer message text, and the original exception is
        // kept as the inner exception.
        throw new CommandExecutionException(string.Format("Failed to merge snapshots. {0}", ex.Message), ex);
      }

      message = string.Format("Snapshot merging finished [{0}]", DateTime.Now);
      Console.WriteLine(message);
      Logger.LogMessage(message);
    }
  }
}
