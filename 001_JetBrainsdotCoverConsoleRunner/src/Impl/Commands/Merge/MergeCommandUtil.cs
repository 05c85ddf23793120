/*
 * Merges coverage snapshots in rounds, each handling at most five inputs, with the smallest
 * snapshots first. Every round except the last writes to a new temporary snapshot, which is
 * carried into the next round. The final round writes to the caller's target. Afterwards, the
 * files behind the temporary snapshots are deleted, even if a merge throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.Progress;
using JetBrains.ComponentModel;
using JetBrains.Profiler.Snapshot.Coverage.Interface;
using JetBrains.Profiler.Snapshot.Interface.Storage;
using JetBrains.Profiler.Util.IO;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Merge
{
  internal static class MergeCommandUtil
  {
    private const int MaxNumberOfSnapshotsToMergeSimultaneously = 5;

    public static void Merge(
      [NotNull] IEnumerable<IStorageDescriptor> sourceDescriptors,
      [NotNull] IStorageDescriptor targetDescriptor,
      [CanBeNull] string tempDir,
      MergeType mergeType,
      [NotNull] IComponentContainer componentContainer,
      bool verbose = false)
    {
      if (sourceDescriptors == null)
        throw new ArgumentNullException("sourceDescriptors");

      if (targetDescriptor == null)
        throw new ArgumentNullException("targetDescriptor");

      if (componentContainer == null)
        throw new ArgumentNullException("componentContainer");

      // Each size is computed once here, not again inside the sort.
      var descriptorsWithSizes = sourceDescriptors
        .Select(descriptor => new Pair<IStorageDescriptor, long>(descriptor, GetSnapshotSize(descriptor)))
        .ToArray();

      // Sorting by ascending size puts the smallest snapshots into the early rounds, whose results
      // are merged again in later rounds.
      var descriptors = descriptorsWithSizes
        .OrderBy(pair => pair.Second)
        .Select(pair => pair.First)
        .ToArray();

      var snapshotManager = componentContainer.GetComponent<ICoverageSnapshotManager>();

      // More than five inputs means more than one round, so progress is printed only when there
      // are several rounds.
      var writeInfoToConsole = verbose && descriptors.Length > MaxNumberOfSnapshotsToMergeSimultaneously;

      var intermediateDescriptors = new List<IStorageDescriptor>();

      try
      {
        // An empty source makes Convolve throw ArgumentException before any merge runs.
        ConvolutionUtil.Convolve(descriptors, MaxNumberOfSnapshotsToMergeSimultaneously, (batch, firstIndex, lastIndex, lastStep) =>
        {
          // Intermediate results go to a uniquely named temp file, placed in tempDir when one is
          // given and in the default temp location otherwise.
          var batchTargetDescriptor = lastStep
            ? targetDescriptor
            : new FileSystemStorageDescriptor(string.IsNullOrEmpty(tempDir)
              ? TempUtil.CreateUniqueTempFile("ssm")
              : TempUtil.CreateSpecificUniqueTempFile(tempDir, "ssm"));


          // The numbers are 1-based positions in the size-sorted list, for example "Merging
          // snapshots 6-9" for the second round of twelve.
          var infoMessage = string.Format("Merging snapshots {0}-{1}", firstIndex + 1, lastIndex + 1);
          Logger.LogMessage(infoMessage);
          if (writeInfoToConsole)
            Console.WriteLine(infoMessage);

          snapshotManager.Merge(mergeType, batch, batchTargetDescriptor, null, null, NullProgressIndicator.Instance);

          // Only intermediate outputs are recorded for cleanup, so the target is never deleted.
          if (!lastStep)
            intermediateDescriptors.Add(batchTargetDescriptor);

          return batchTargetDescriptor;
        });
      }
      finally
      {
        // Deletes every file that the index of each file-name-based intermediate snapshot lists.
        foreach (var path in intermediateDescriptors
          .OfType<FileNameBasedStorageDescriptor>().SelectMany(descriptor => SnapshotFilesEnumerationUtil.GetFileNames(descriptor.IndexFile)))
        {
          try
          {
            File.Delete(path);
          }
          catch (Exception e)
          {
            // A failed delete is logged and skipped, so the other files are still removed.
            Logger.LogException(String.Format("Failed to delete auxiliary file '{0}'", path), e);
          }
        }
      }
    }

    private static long GetSnapshotSize(IStorageDescriptor descriptor)
    {
      // Snapshots that are not file-name based count as size 0, so they sort first.
      var fileNameBasedDescriptor = descriptor as FileNameBasedStorageDescriptor;

      if (fileNameBasedDescriptor == null)
        return 0;

      var indexFile = fileNameBasedDescriptor.IndexFile;

      var result = 0L;
      foreach (var path in SnapshotFilesEnumerationUtil.GetFileNames(indexFile))
      {
        try
        {
          // Files that cannot be read add nothing to the total, and do not stop the count.
          result += new FileInfo(path).Length;
        }
        catch
        {
        }
      }

      return result;
    }
  }
}
