/*
 * Deletes the files of coverage snapshots named by descriptor files. Execute first expands every
 * descriptor into its index files, and fails before anything is deleted if that step throws. It
 * then deletes every file each index file lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.dotCover.ConsoleRunner.Commands;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Delete
{
  internal class DeleteCommand : IValidatedCommand
  {
    private readonly IEnumerable<string> myDescriptorFiles;

    public DeleteCommand(IEnumerable<string> descriptorFiles)
    {
      myDescriptorFiles = descriptorFiles;
    }

    #region IValidatedCommand Members

    public void Execute()
    {
      var sourceFiles = new List<string>();
      try
      {
        foreach (string fileName in myDescriptorFiles)
        {
          sourceFiles.AddRange(SnapshotFilesEnumerationUtil.GetIndexFiles(fileName));
        }
      }
      catch (Exception e)
      {
        throw new CommandExecutionException("Failed to obtain source files for the 'delete' command",
                                            e);
      }

      // A failed deletion is logged and the remaining files are still tried. A single exception at
      // the end reports that at least one deletion failed.
      bool fail = false;
      foreach (string file in sourceFiles.SelectMany(SnapshotFilesEnumerationUtil.GetFileNames))
      {
        try
        {
          File.Delete(file);
        }
        catch (Exception e)
        {
          fail = true;
          Logger.LogException(string.Format("Failed to delete file '{0}'", file), e);
        }
      }
      if (fail)
      {
        throw new CommandExecutionException("Failed to delete snapshot files");
      }
    }

    #endregion
  }
}
