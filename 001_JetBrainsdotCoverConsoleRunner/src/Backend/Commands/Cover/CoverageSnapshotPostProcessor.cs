/*
 * Runs a chain of named snapshot steps in order, passing each step's output file to the next step
 * as its input. SetSource must be called once, before any AddOneToOne. Execute then writes
 * intermediate results to temp files created by the temp dir parameter, and the last result to the
 * given output path. Each consumed input is deleted through the snapshot manager unless
 * intermediate files are to be kept.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;
using JetBrains.Profiler.Snapshot.Interface.Storage;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal class CoverageSnapshotPostProcessor
  {
    [NotNull]
    private readonly IMessageWriter myMessageWriter;

    [NotNull]
    private readonly TempDirParameter myTempDir;
    private readonly bool myKeepIntermediate;
    private readonly ICoverageSnapshotManager mySnapshotManager;
    private readonly FileSystemPath myOutput;

    /// <summary>
    /// Step name with an action taking (input, output); the first entry is the source, whose input
    /// is always null.
    /// </summary>
    private readonly List<Tuple<string, Action<FileSystemPath, FileSystemPath>>> mySteps =
      new List<Tuple<string, Action<FileSystemPath, FileSystemPath>>>();

    public CoverageSnapshotPostProcessor(
      [NotNull] IMessageWriter messageWriter,
      [NotNull] FileSystemPath output,
      [NotNull] TempDirParameter tempDir,
      bool keepIntermediate,
      ICoverageSnapshotManager snapshotManager)
    {
      if (output == null)
        throw new ArgumentNullException(nameof(output));
      myOutput = output;
      myMessageWriter = messageWriter ?? throw new ArgumentNullException(nameof(messageWriter));
      myTempDir = tempDir ?? throw new ArgumentNullException(nameof(tempDir));
      myKeepIntermediate = keepIntermediate;
      mySnapshotManager = snapshotManager;
    }

    public void SetSource(string name, Action<FileSystemPath> step)
    {
      if (!mySteps.IsEmpty())
      {
        throw new InvalidOperationException("Source is already set");
      }

      // The source step's single-argument action is wrapped so that it ignores the input path.
      mySteps.Add(Tuple.Create<string, Action<FileSystemPath, FileSystemPath>>(
        name, delegate(FileSystemPath _, FileSystemPath output) { step.Invoke(output); }));
    }

    public void AddOneToOne(string name, Action<FileSystemPath, FileSystemPath> step)
    {
      if (mySteps.IsEmpty())
      {
        throw new InvalidOperationException("Source is not set");
      }

      mySteps.Add(Tuple.Create(name, step));
    }

    public void Execute()
    {
      if (mySteps.IsEmpty())
      {
        throw new InvalidOperationException("Nothing to execute");
      }

      myMessageWriter.WriteStatusMessage(Status.Normal, "Coverage results post-processing started [{0}]", DateTime.Now);

      FileSystemPath input = null;

      for (int i = 0; i < mySteps.Count; i++)
      {
        string name = mySteps[i].Item1;
        Action<FileSystemPath, FileSystemPath> step = mySteps[i].Item2;
        // With steps S, A and B: S writes temp1, A reads temp1 and writes temp2, and B reads temp2
        // and writes the output; with only a source, it writes the output directly.
        bool isLast = i == mySteps.Count - 1;

        myMessageWriter.WriteInternalMessage($"Executing post process step '{name}'");

        FileSystemPath output = isLast ? myOutput : myTempDir.CreateTempFile("ssm");
        try
        {
          step.Invoke(input, output);
        }
        catch
        {
          // A failed intermediate step's own temp output is deleted too.
          if (!isLast)
            TryDelete(output);
          throw;
        }
        finally
        {
          // Runs on success and failure alike, so each consumed input is removed; the first step's
          // null input is skipped in TryDelete.
          TryDelete(input);
        }

        input = output;
      }

      myMessageWriter.WriteStatusMessage(Status.Normal, "Coverage results post-processing finished [{0}]", DateTime.Now);
    }

    private void TryDelete(FileSystemPath input)
    {
      // When intermediates are kept, nothing is deleted, including a failed step's temp output.
      if (input == null || myKeepIntermediate)
        return;

      mySnapshotManager.TryDelete(new FileSystemStorageDescriptor(input));
    }
  }
}
