/*
 * Keeps coverage snapshots as single files and works on them through CoverageSnapshotFile. The
 * manager checks, copies or zips, deletes, opens and complements a storage; CoverageSnapshot wraps
 * a loaded file for readers; SnapshotMerger loads several files on a background task, folds them
 * into one and saves it. Complement and Merge both load whole files into memory, change them there
 * and write the result back in one save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Application.Progress;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface.Metadata;
using JetBrains.dotCover.Snapshot;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.SnapshotOperations;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Snapshot.Interface.Storage;

namespace JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Impl
{
  /// <summary>Snapshots kept as single files in the format of <see cref="CoverageSnapshotFile"/>.</summary>
  public class CoverageSnapshotManager : ICoverageSnapshotManager
  {
    public bool IsCoverageSnapshot(IStorageDescriptor storage) => CoverageSnapshotFile.IsSnapshotFile(storage.Path.FullPath);

    /// <summary>
    /// A storage here is one file, so its own path is the only file it has.
    /// </summary>
    public IEnumerable<string> ListFiles(IStorageDescriptor storage) => new[] { storage.Path.FullPath };

    public void SaveAs(IStorageDescriptor source, IStorageDescriptor target, IProgressIndicator progress)
    {
      // The check comes before anything is written, so a source that is not a snapshot throws
      // InvalidDataException and leaves the target as it was.
      if (!IsCoverageSnapshot(source))
        throw new InvalidDataException($"'{source}' is not a coverage snapshot");
      // A zip target gets a new archive with one entry named after the source's file name; any
      // other target gets a plain overwriting copy, which is skipped when both paths are equal.
      if (target is ZipStreamStorageDescriptor)
      {
        // read first: the source may be the target itself
        var data = new MemoryStream();
        using (var stream = CoverageSnapshotFile.OpenRead(source.Path.FullPath))
          stream.CopyTo(data);
        // File.Create truncates the target, which is why the source was buffered first; the
        // archive disposes its file stream when it is closed.
        using (var zip = new ZipArchive(File.Create(target.Path.FullPath), ZipArchiveMode.Create))
        using (var entry = zip.CreateEntry(Path.GetFileName(source.Path.FullPath)).Open())
          data.WriteTo(entry);
      }
      else if (source.Path != target.Path)
        File.Copy(source.Path.FullPath, target.Path.FullPath, true);
    }

    /// <summary>
    /// Reports failure through the result: false for a missing file or for an IO or access error
    /// during the delete; other exceptions still propagate.
    /// </summary>
    public bool TryDelete(IStorageDescriptor storage)
    {
      try
      {
        if (!storage.Path.ExistsFile)
          return false;
        File.Delete(storage.Path.FullPath);
        return true;
      }
      catch (IOException) { return false; }
      catch (UnauthorizedAccessException) { return false; }
    }

    /// <summary>
    /// The whole file is loaded eagerly into the returned snapshot.
    /// </summary>
    public ICoverageSnapshot Open(IStorageDescriptor storage, Lifetime lifetime) =>
      new CoverageSnapshot(CoverageSnapshotFile.Load(storage.Path.FullPath));

    /// <summary>Adds the scope's assemblies that the snapshot lacks, with their code as not run.</summary>
    public void Complement(IStorageDescriptor storage, ISnapshotScopeInfoProvider scope, CoverageFilterSet coverageFilters,
      AttributeFilterSet attributeFilters, IProgressIndicator progress)
    {
      var path = storage.Path.FullPath;
      // The snapshot is loaded once, extended in memory and written back to the same path at the
      // end.
      var snapshot = CoverageSnapshotFile.Load(path);
      using (var filter = new SnapshotFilter(coverageFilters, attributeFilters))
      {
        foreach (var assembly in scope.GetAssemblies())
        {
          var metadata = filter.GetMetadata(assembly.FullPath);
          // An assembly the filter gives no metadata for is skipped, as is one whose module the
          // snapshot already has, so modules with recorded hits are not touched.
          if (metadata == null || snapshot.HasModule(metadata.Name))
            continue;
          // Only methods that the coverage and attribute filters include are added.
          foreach (var m in metadata.GetMethods().Where(m => filter.Includes(metadata.Name, assembly.FullPath, m.Type, m.Name, m.Token)))
          {
            var method = snapshot.GetOrAddModule(metadata.Name, assembly.FullPath).GetOrAddMethod(m.Type, m.Name, m.Token, m.File);
            // Each statement of the method is passed to AddHits on the method entry just found or
            // created.
            m.Statements.ForEach(method.AddHits);
          }
        }
      }
      // Overwrites the original file with the complemented snapshot.
      snapshot.Save(path);
    }
  }

  /// <summary>An opened snapshot. Code left out by filters is absent from it, so no filtered sections are listed.</summary>
  public class CoverageSnapshot : ICoverageSnapshot
  {
    /// <summary>
    /// One shared instance serves all four sections; its zero-length array is a read-only
    /// ICollection, so Add on it throws NotSupportedException.
    /// </summary>
    private static readonly IMetadataIdsSection ourEmpty = new MetadataIdsSection();

    public CoverageSnapshot(CoverageSnapshotFile data) { Data = data; }

    public CoverageSnapshotFile Data { get; }

    public IMetadataIdsSection GetFilteredEventsSection() => ourEmpty;
    public IMetadataIdsSection GetFilteredMethodsSection() => ourEmpty;
    public IMetadataIdsSection GetFilteredPropertiesSection() => ourEmpty;
    public IMetadataIdsSection GetFilteredTypesSection() => ourEmpty;

    private sealed class MetadataIdsSection : IMetadataIdsSection
    {
      public ICollection<int> MetadataIds { get; } = new int[0];
    }
  }

  /// <summary>Merges snapshot files into one: a statement in several gets the sum of its hits.</summary>
  public class SnapshotMerger : ISnapshotMerger
  {
    private readonly IWorkspaceProgressTracker myProgressTracker;

    /// <summary>
    /// The tracker is optional; with null, merging runs without progress reporting.
    /// </summary>
    public SnapshotMerger(IWorkspaceProgressTracker progressTracker = null) { myProgressTracker = progressTracker; }

    public Task Merge(string[] sources, string output, MergeOptions options, string tempDir, IProgressId progressId) =>
      Task.Run(() =>
      {
        var progress = myProgressTracker?.TryGetIndicator(progressId);
        // All sources are checked before any is loaded, so one bad path throws before anything is
        // merged or written.
        var bad = sources.FirstOrDefault(s => !CoverageSnapshotFile.IsSnapshotFile(s));
        if (bad != null)
          throw new InvalidDataException($"'{bad}' is not a coverage snapshot");
        // Starts empty and takes each source in order; with sources a and b the step names read
        // "Merging snapshot 1 of 2: a" then "Merging snapshot 2 of 2: b". With no sources an empty
        // snapshot is saved.
        var result = new CoverageSnapshotFile();
        for (var i = 0; i < sources.Length; i++)
        {
          progress?.StepName.SetValue($"Merging snapshot {i + 1} of {sources.Length}: {sources[i]}");
          result.MergeFrom(CoverageSnapshotFile.Load(sources[i]));
        }
        progress?.StepName.SetValue($"Saving merged snapshot: {output}");
        result.Save(output);
        // Sources are compared with the output by full path, so merging a and b into a deletes
        // only b and keeps the result.
        if (options.RemoveSourceSnapshots)
          foreach (var source in sources.Where(s => Path.GetFullPath(s) != Path.GetFullPath(output)))
            File.Delete(source);
      });
  }
}
