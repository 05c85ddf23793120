/*
 * Runs one coverage session and turns its output into a single snapshot file. Execute hands
 * DoExecute to the context's shell executor, which supplies the component container. DoExecute
 * makes sure the output directory exists, launches the configured target through ILauncherFacade
 * and waits for it, and copies the session's core log files into the main log. It then merges
 * every index file the session produced into the snapshot at the output path. Failures in
 * directory creation, launch and merge surface as CommandExecutionException, while a non-zero exit
 * code of the analysed application only changes the context's exit code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Application.Progress;
using JetBrains.ComponentModel;
using JetBrains.dotCover.ConsoleRunner.Commands;
using JetBrains.dotCover.LaunchingServices.Interface;
using JetBrains.Profiler.Snapshot.Coverage.Interface;
using JetBrains.Profiler.Snapshot.Interface.Storage;
using JetBrains.Util;


namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Cover
{
  internal class CoverCommand: IValidatedCommand
  {
    /// <summary>
    /// Width of the '=' border line that frames each embedded core log file.
    /// </summary>
    private const int SectionHeaderLength = 100;

    private readonly ICoverageConfiguration myConfiguration;
    private readonly ICommandExecutionContext myContext;
    private readonly string myOutputSnapshotPath;
    private readonly string myTempDir;

    public CoverCommand(ICommandExecutionContext context, ICoverageConfiguration configuration,
                        string tempDir, string outputSnapshotPath)
    {
      myContext = context;
      myConfiguration = configuration;
      myTempDir = tempDir;
      myOutputSnapshotPath = outputSnapshotPath;
    }

    #region IValidatedCommand Members

    public void Execute()
    {
      myContext.ShellExecutor.Invoke(DoExecute);
    }

    #endregion

    private void DoExecute(IComponentContainer componentContainer)
    {
      // Only the directory part of the output path is created. The handler rethrows any failure as
      // CommandExecutionException, so the session never starts without a place for the snapshot.
      FileNameUtil.EnsureDirectoryExists(
        myOutputSnapshotPath,
        (e, directoryName) =>
          {
            throw new CommandExecutionException(
              string.Format("'cover' command failed to create output descriptor directory '{0}'",
                            directoryName), e);
          });

      string startingMessage = string.Format("Coverage session started [{0}]", DateTime.Now);
      Console.WriteLine(startingMessage);
      Logger.LogMessage(startingMessage);

      ICoverageSessionResult coverageSessionResult;

      // Any failure from getting the launcher or from the launch itself is wrapped, so callers see
      // a single exception type.
      try
      {
        ILauncherFacade launcherFacade = componentContainer.GetComponent<ILauncherFacade>();
        coverageSessionResult =
          launcherFacade.LaunchAndWait(myConfiguration,
                                       LauncherConflictResolutionPolicy.RunDotCoverRegardlessOfPriorLoaderExecution);
      }
      catch (Exception e)
      {
        throw new CommandExecutionException("Failed to perform coverage analysis", e);
      }

      string finishingMessage = string.Format("Coverage session finished [{0}]", DateTime.Now);
      Console.WriteLine(finishingMessage);
      Logger.LogMessage(finishingMessage);
      Logger.LogMessage("Index Files = {0}",
                        string.Join(", ",
                                    coverageSessionResult.IndexFileDescriptors.Select(d => d.PresentableName).ToArray()));
      Logger.LogMessage("Log Files = {0}",
                        string.Join(", ",
                                    coverageSessionResult.LogFileDescriptors.Select(d => d.PresentableName).ToArray()));
      Logger.LogMessage("Cancelled = {0}", coverageSessionResult.Cancelled);
      Logger.LogMessage("Exit Code = {0}", coverageSessionResult.ExitCode);

      // Only log descriptors that are FileSystemStorageDescriptor carry a file path; other kinds
      // are left out of the embedded logs.
      string[] logFileNames =
        coverageSessionResult.LogFileDescriptors.OfType<FileSystemStorageDescriptor>().Select(
          descriptor => descriptor.IndexFile).ToArray();
      EmbedCoreLogsIntoMainLog(logFileNames);

      // ExitCode is nullable, and null means no code was reported, which is not treated as a
      // failure. A non-zero code is recorded on the context, but processing continues so the
      // snapshot is still written.
      if (coverageSessionResult.ExitCode != null && coverageSessionResult.ExitCode != 0)
      {
        string message = string.Format("Analysed application exited with code '{0}'",
                                       coverageSessionResult.ExitCode.Value);
        Logger.LogMessage(message);
        Console.WriteLine(message);
        myContext.ExitCode = ExitCodes.NonZeroExitCodeInApplicationBeingAnalysed;
      }

      // Without any index file there is nothing to merge, so the command fails here rather than
      // inside the merge.
      if (!coverageSessionResult.IndexFileDescriptors.Any())
      {
        throw new CommandExecutionException("Coverage session finished but no snapshots were created");
      }

      string startMergingMessage = string.Format("Coverage results post-processing started [{0}]", DateTime.Now);
      Console.WriteLine(startMergingMessage);
      Logger.LogMessage(startMergingMessage);

      try
      {
        var mergeAssistant = componentContainer.GetComponent<ICoverageSnapshotMergeAssistant>();
        // Merges all index files of the session into one snapshot at the output path using the
        // StackedDiff merge, with immediate cleanup and the validated temp directory. Merge
        // messages and progress are discarded.
        mergeAssistant.Merge(
          MergeType.StackedDiff,
          coverageSessionResult.IndexFileDescriptors,
          new FileSystemStorageDescriptor(myOutputSnapshotPath),
          CleanupPolicy.Immediate,
          null, null, 5, myTempDir, message => { }, NullProgressIndicator.Instance);
      }
      catch (Exception e)
      {
        throw new CommandExecutionException("Failed to merge snapshots during coverage results post-processing. " + e.Message,
                                            e);
      }

      string doneMessage = string.Format("Coverage results post-processing finished [{0}]", DateTime.Now);
      Console.WriteLine(doneMessage);
      Logger.LogMessage(doneMessage);
    }

    /// <summary>
    /// Copies each core log file line by line into the main log. The border is written before the
    /// first file and after every file, so two files give border, header, lines, border, header,
    /// lines, border.
    /// </summary>
    private static void EmbedCoreLogsIntoMainLog(IEnumerable<string> logFileNames)
    {
      string borderLine = new string('=', SectionHeaderLength);
      bool firstFile = true;
      foreach (string logFile in logFileNames)
      {
        if (firstFile)
        {
          Logger.LogMessage(borderLine);
        }
        Logger.LogMessage("Core log file: " + logFile);
        // A file that can't be read is logged and skipped; the remaining files are still embedded
        // and the session does not fail.
        try
        {
          using (var logFileReader = new StreamReader(logFile))
          {
            string line = logFileReader.ReadLine();
            while (line != null)
            {
              Logger.LogMessage(line);
              line = logFileReader.ReadLine();
            }
          }
        }
        catch (Exception e)
        {
          Logger.LogException("Failed to read core log file", e);
        }
        Logger.LogMessage(borderLine);
        firstFile = false;
      }
    }
  }
}
