/*
 * Contracts between snapshot storage and the workspace: ICoverageSnapshotManager works on
 * storages, its Open yields an ICoverageSnapshot whose filtered sections list metadata ids,
 * Complement takes its assemblies from an ISnapshotScopeInfoProvider, and ISnapshotChangeHandler
 * takes an opened snapshot into the workspace.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Application.Progress;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface.Metadata;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Snapshot.Interface.Storage;
using JetBrains.Util;

namespace JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface
{
  /// <summary>Names the assemblies whose unexecuted code a snapshot is complemented with.</summary>
  public interface ISnapshotScopeInfoProvider
  {
    /// <summary>
    /// Each path is read as an assembly whose metadata may be added to a snapshot.
    /// </summary>
    IEnumerable<FileSystemPath> GetAssemblies();
  }

  /// <summary>A snapshot opened for reading.</summary>
  public interface ICoverageSnapshot
  {
    IMetadataIdsSection GetFilteredEventsSection();
    IMetadataIdsSection GetFilteredMethodsSection();
    IMetadataIdsSection GetFilteredPropertiesSection();
    IMetadataIdsSection GetFilteredTypesSection();
  }

  public interface ICoverageSnapshotManager
  {
    bool IsCoverageSnapshot(IStorageDescriptor storage);
    /// <summary>
    /// The files that make up the storage; a single-file storage gives just its own path.
    /// </summary>
    IEnumerable<string> ListFiles(IStorageDescriptor storage);
    void SaveAs(IStorageDescriptor source, IStorageDescriptor target, IProgressIndicator progress);
    /// <summary>
    /// Reports whether the storage was deleted through the result rather than by throwing.
    /// </summary>
    bool TryDelete(IStorageDescriptor storage);
    /// <summary>
    /// The given lifetime is the one the opened snapshot belongs to.
    /// </summary>
    ICoverageSnapshot Open(IStorageDescriptor storage, Lifetime lifetime);
    void Complement(IStorageDescriptor storage, ISnapshotScopeInfoProvider scope, CoverageFilterSet coverageFilters,
      AttributeFilterSet attributeFilters, IProgressIndicator progress);
  }
}

namespace JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface.Metadata
{
  /// <summary>The metadata ids a section of a snapshot lists.</summary>
  public interface IMetadataIdsSection
  {
    /// <summary>
    /// An empty collection means the section lists no ids.
    /// </summary>
    ICollection<int> MetadataIds { get; }
  }
}

namespace JetBrains.dotCover.Workspace.Impl.WorkspaceCore.Model.Interface
{
  using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;

  /// <summary>Loads an opened snapshot into the workspace's snapshot container.</summary>
  public interface ISnapshotChangeHandler
  {
    /// <summary>
    /// Returns a Task, so the caller can await the load; the handler gets the LifetimeDefinition
    /// itself rather than a Lifetime, which lets it terminate the snapshot's lifetime.
    /// </summary>
    Task HandleSnapshotChanged(ICoverageSnapshot snapshot, LifetimeDefinition snapshotLifetime, bool isNew,
      IProgressIndicator progress);
  }
}
