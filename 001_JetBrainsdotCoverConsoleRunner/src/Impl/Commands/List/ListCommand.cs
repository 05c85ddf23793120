/*
 * Writes a text file that lists the snapshot files behind one or more source descriptors. Execute
 * first expands every descriptor into index files, then makes sure the output file's directory
 * exists, then writes the file names each index file yields, one per line. A failure while
 * collecting or while writing is rethrown as a CommandExecutionException whose message names that
 * stage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.dotCover.ConsoleRunner.Commands;
using JetBrains.dotCover.ConsoleRunner.Impl.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.List
{
  internal class ListCommand : IValidatedCommand
  {
    private readonly string myOutputFile;
    private readonly IEnumerable<string> mySourceDescriptors;

    public ListCommand(IEnumerable<string> sourceDescriptors, string outputFile)
    {
      mySourceDescriptors = sourceDescriptors;
      myOutputFile = outputFile;
    }

    public void Execute()
    {
      // All index files are collected before the output is opened, so a descriptor that fails to
      // expand leaves no partial output file.
      var indexFiles = new List<string>();
      try
      {
        foreach (var sourceDescriptor in mySourceDescriptors)
          indexFiles.AddRange(SnapshotFilesEnumerationUtil.GetIndexFiles(sourceDescriptor));
      }
      catch (Exception ex)
      {
        throw new CommandExecutionException("Failed to obtain source files for the 'list' command", ex);
      }
      FileNameUtil.EnsureDirectoryExists(myOutputFile,
                                         (e, directoryName) =>
                                         { throw new CommandExecutionException(string.Format("'list' command failed to create output directory '{0}'", directoryName), e); });

      try
      {
        // This StreamWriter constructor overwrites an existing file. The using block closes the
        // file even when enumerating file names throws part way through.
        using (var writer = new StreamWriter(myOutputFile))
          foreach (var fileName in indexFiles.SelectMany(SnapshotFilesEnumerationUtil.GetFileNames))
            writer.WriteLine(fileName);
      }
      catch (Exception ex)
      {
        throw new CommandExecutionException(string.Format("Failed to write list of snapshot files to the {0}", myOutputFile), ex);
      }
    }
  }
}
