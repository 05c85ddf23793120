// Stand-in for the profiler core's JetBrains.Profiler.Snapshot.Interface.Storage: where a snapshot is kept.
using JetBrains.Util;

namespace JetBrains.Profiler.Snapshot.Interface.Storage
{
  /// <summary>Where a snapshot is kept: a file of its own, or a zip archive that holds that file.</summary>
  public interface IStorageDescriptor
  {
    FileSystemPath Path { get; }
  }

  public class FileSystemStorageDescriptor : IStorageDescriptor
  {
    public FileSystemStorageDescriptor(FileSystemPath path) { Path = path; }
    public FileSystemPath Path { get; }
    public override string ToString() => Path.FullPath;
  }

  public class ZipStreamStorageDescriptor : IStorageDescriptor
  {
    public ZipStreamStorageDescriptor(FileSystemPath path) { Path = path; }
    public FileSystemPath Path { get; }
    public override string ToString() => Path.FullPath;
  }
}
