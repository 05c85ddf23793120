/*
 * Converts a coverage snapshot into a zipped snapshot file. Execute hands DoExecute to the
 * context's shell executor, which supplies the component container. DoExecute resolves the source
 * to index files, uses the first one and makes sure the output directory exists. It then asks the
 * snapshot manager to save the file-system snapshot into zip storage.
 */
using System;
using System.Linq;
using JetBrains.ComponentModel;
using JetBrains.dotCover.ConsoleRunner.Commands;
using JetBrains.dotCover.ConsoleRunner.Util;
using JetBrains.Profiler.Snapshot.Coverage.Interface;
using JetBrains.Profiler.Snapshot.Interface.Storage;
using JetBrains.Util;
using JetBrains.Application.Progress;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Zip
{
  internal class ZipCommand : IValidatedCommand
  {
    private readonly ICommandExecutionContext myContext;
    private readonly ZipParams myParameters;

    public ZipCommand(ICommandExecutionContext context, ZipParams parameters)
    {
      myContext = context;
      myParameters = parameters;
    }

    #region IValidatedCommand Members

    public void Execute()
    {
      myContext.ShellExecutor.Invoke(DoExecute);
    }

    #endregion

    private void DoExecute(JetBrains.ComponentModel.IComponentContainer componentContainer)
    {
      string[] sourceFiles;
      try
      {
        sourceFiles = SnapshotFilesEnumerationUtil.GetIndexFiles(myParameters.Source.Value).ToArray();
      }
      catch (Exception e)
      {
        throw new CommandExecutionException("Failed to obtain source files for the 'zip' command", e);
      }

      // Emptiness can only be known once the source descriptor has been read, so it surfaces as a
      // validation error at execution time.
      if (sourceFiles.Length == 0)
        throw new ValidationException("Zip source descriptor doesn't refer to any snapshots");
      if (sourceFiles.Length > 1)
        Logger.LogMessage("Zip source descriptor refers to more than one snapshot. Only the first one will be taken into account.");

      FileNameUtil.EnsureDirectoryExists(
        myParameters.Output.Value,
        (e, directoryName) => { throw new CommandExecutionException(string.Format("'zip' command failed to create output file directory '{0}'", directoryName), e); });

      var fileDescriptor = new FileSystemStorageDescriptor(sourceFiles[0]);
      var zipDescriptor = new ZipStreamStorageDescriptor(myParameters.Output.Value);
      try
      {
        // No progress is reported, and any save failure becomes a command execution error with the
        // original as its inner exception.
        componentContainer.GetComponent<ICoverageSnapshotManager>().SaveAs(fileDescriptor, zipDescriptor, NullProgressIndicator.Instance);
      }
      catch (Exception e)
      {
        throw new CommandExecutionException("Failed to create zipped snapshot", e);
      }
    }
  }
}
