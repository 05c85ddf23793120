/*
 * Declares the contracts through which the workspace is reached: the workspace and its factory,
 * the snapshot merger and its options, progress tracking, and the configurators for coverage tree
 * structure, namespace grouping, filtering and tree and hot-spot builds. All of them are
 * interfaces, enums or a settable options class. None holds logic of its own. A caller binds a
 * progress indicator to get an IProgressId and passes that id to merges and report builds.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Application.Progress;
using JetBrains.DataFlow;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Impl.CoverageTree.Model.Interface;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.Workspace
{
  /// <summary>
  /// A workspace: its own components, and a snapshot container made on first use that holds the
  /// components working on the snapshot opened in it.
  /// </summary>
  public interface IWorkspace
  {
    T GetComponent<T>();
    /// <summary>
    /// Because this is a Lazy, the container is made on the first read of Value and then shared by
    /// every later reader.
    /// </summary>
    Lazy<ILightContainer> SnapshotContainer { get; }
  }
}

namespace JetBrains.dotCover.ClientCore.Workspaces.Model.Interface
{
  using JetBrains.dotCover.Workspace;

  public interface IWorkspaceFactory
  {
    IWorkspace CreateWorkspace(Lifetime lifetime);
  }
}

namespace JetBrains.dotCover.Workspace.Contract
{
  /// <summary>
  /// DotCover is the only member, so it is also the enum's default value.
  /// </summary>
  public enum WorkspaceProductContext
  {
    DotCover
  }
}

namespace JetBrains.dotCover.Workspace.Contract.SnapshotOperations
{
  public enum MergeType
  {
    Synchronous,
    InMemory
  }

  public enum MetadataMappingMode
  {
    Auto,
    RebuildMappingIfInconsistent
  }

  /// <summary>
  /// All the options are plain settable properties, so an unset MergeOptions has MergeType
  /// Synchronous and MetadataMappingMode Auto, both of which are the zero members, along with false
  /// flags and a zero maximum.
  /// </summary>
  public class MergeOptions
  {
    public MergeType MergeType { get; set; }
    public MetadataMappingMode MetadataMappingMode { get; set; }
    public bool RemoveSourceSnapshots { get; set; }
    public int MaxNumberOfSnapshotsToBeMergedSimultaneously { get; set; }
    public bool MergeToSingleFile { get; set; }
  }

  public interface ISnapshotMerger
  {
    Task Merge(string[] sources, string output, MergeOptions options, string tempDir, IProgressId progressId);
  }
}

namespace JetBrains.dotCover.Workspace.Contract.Infrastructure
{
  public interface IWorkspaceProgressTracker
  {
    /// <summary>
    /// The id returned here is the IProgressId that Merge and the report builders' BuildReport
    /// take.
    /// </summary>
    IProgressId CreateAndBindProgress(Lifetime lifetime, IProgressIndicator progressIndicator);

    /// <summary>The indicator bound to the id, or null.</summary>
    IProgressIndicator TryGetIndicator(IProgressId id);
  }
}

namespace JetBrains.dotCover.Workspace.Contract.CoverageTree
{
  public interface ICoverageTreeStructureProvider
  {
    /// <summary>
    /// This returns a Task, so a caller can await it before reading a tree that is still being
    /// modified.
    /// </summary>
    Task WhenCurrentModificationFinished();
  }
}

namespace JetBrains.dotCover.Workspace.Contract.Grouping
{
  public interface INamespaceGroupingConfigurator
  {
    /// <summary>
    /// This is an observable property rather than a plain bool, so the setting can be both read and
    /// set through it.
    /// </summary>
    IProperty<bool> GroupingEnabled { get; }
  }
}

namespace JetBrains.dotCover.Workspace.Contract.Filtering
{
  public interface IAutoPropertiesFilterConfigurator
  {
    Task SetHideAutoProperties(bool hide);
  }

  public interface IDocumentsFilterConfigurator
  {
    Task SetFilteredDocumentMasks(IEnumerable<string> masks);
  }
}

namespace JetBrains.dotCover.Workspace.Impl.CoverageTree.Model.Interface
{
  public interface ICoverageTreeBuildConfigurator
  {
    bool SuppressBuild { get; set; }
    TypeMembersProcessingMode TypeMembersProcessingMode { get; set; }
    MetadataNodesPresentationSettings NodesPresentationSettings { get; set; }
    bool PreBuildFullNodeNames { get; set; }
  }
}

namespace JetBrains.dotCover.Workspace.Impl.HotSpots.Model.Interface
{
  public interface IHotSpotsBuildConfigurator
  {
    bool SuppressBuild { get; set; }
  }
}
