// Stand-in for the vendor's platform path type: an absolute or relative file system path with the
// helpers the files call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JetBrains.Util
{
  public interface IPath
  {
    string ExtensionNoDot { get; }
  }

  public static class PathEx
  {
    public static bool IsNullOrEmpty(this FileSystemPath path) => path == null || path.IsEmpty;

  }

  public sealed class FileSystemPath : IPath, IEquatable<FileSystemPath>
  {
    public static readonly FileSystemPath Empty = new FileSystemPath(string.Empty);

    private FileSystemPath(string path) { FullPath = path; }

    public string FullPath { get; }

    public bool IsEmpty => FullPath.Length == 0;

    public bool IsAbsolute => !IsEmpty && Path.IsPathRooted(FullPath);

    public string Name => Path.GetFileName(FullPath);

    public string NameWithoutExtension => Path.GetFileNameWithoutExtension(FullPath);

    public string ExtensionWithDot => Path.GetExtension(FullPath);

    public string ExtensionNoDot => ExtensionWithDot.TrimStart('.');

    public FileSystemPath Directory => Parse(Path.GetDirectoryName(FullPath) ?? string.Empty);

    public bool ExistsFile => !IsEmpty && File.Exists(FullPath);

    public bool ExistsDirectory => !IsEmpty && System.IO.Directory.Exists(FullPath);

    public static FileSystemPath Parse(string path)
    {
      if (path == null) throw new ArgumentNullException(nameof(path));
      path = path.Trim();
      if (path.Length == 0) return Empty;
      if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
        throw new ArgumentException($"Invalid path '{path}'");
      if (path.Length > 1) path = path.TrimEnd(Path.DirectorySeparatorChar);
      return new FileSystemPath(path);
    }

    public static FileSystemPath Parse(string path, FileSystemPathInternStrategy strategy) => Parse(path);

    public static FileSystemPath TryParse(string path, FileSystemPathInternStrategy strategy) => TryParse(path);

    public static FileSystemPath TryParse(string path)
    {
      try { return path == null ? Empty : Parse(path); }
      catch (ArgumentException) { return Empty; }
    }

    public FileSystemPath Combine(string relative) =>
      IsEmpty ? Parse(relative) : Parse(Path.GetFullPath(Path.Combine(FullPath, relative)));

    public FileSystemPath MakeAbsoluteBasedOn(FileSystemPath basePath) =>
      IsAbsolute ? this : basePath.Combine(FullPath);

    /// <summary>The path itself when it is absolute, else the path resolved against the base.</summary>
    public static FileSystemPath ParseRelativelyTo(string path, FileSystemPath basePath) =>
      Parse(path).MakeAbsoluteBasedOn(basePath);

    public FileSystemPath ChangeExtension(string extension) => Parse(Path.ChangeExtension(FullPath, extension));

    public string FullPathWithTrailingPathSeparator() =>
      FullPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? FullPath : FullPath + Path.DirectorySeparatorChar;

    public FileSystemPath CombineWithShortName(string name) => Combine(name);

    /// <summary>A path such as "\dir" on Windows: rooted, but on no drive.</summary>
    public bool IsRelativeToDriveRoot() =>
      PlatformUtil.IsRunningUnderWindows && FullPath.StartsWith(@"\") && !FullPath.StartsWith(@"\\");

    public string GetDriveName() => Path.GetPathRoot(FullPath)?.TrimEnd('\\', '/', ':') ?? string.Empty;

    public void AssertIsAbsolute()
    {
      if (!IsAbsolute) throw new InvalidOperationException($"Path '{FullPath}' is not absolute");
    }

    public FileStream OpenStream(FileMode mode, FileAccess access) => File.Open(FullPath, mode, access, FileShare.Read);

    public (string Text, System.Text.Encoding Encoding) ReadAllText2(System.Text.Encoding encoding) =>
      (File.ReadAllText(FullPath, encoding), encoding);

    public void DeleteDirectory()
    {
      if (ExistsDirectory) System.IO.Directory.Delete(FullPath, true);
    }

    public void WriteAllBytes(byte[] bytes) => File.WriteAllBytes(FullPath, bytes);

    public byte[] ReadAllBytes() => File.ReadAllBytes(FullPath);

    public void CreateDirectory()
    {
      if (!IsEmpty) System.IO.Directory.CreateDirectory(FullPath);
    }

    public void DeleteFile()
    {
      if (ExistsFile) File.Delete(FullPath);
    }

    /// <summary>Deletes the file, or the directory with all it holds.</summary>
    public void Delete()
    {
      DeleteFile();
      DeleteDirectory();
    }

    public IEnumerable<FileSystemPath> GetChildFiles(string mask = "*") =>
      ExistsDirectory ? System.IO.Directory.GetFiles(FullPath, mask).Select(Parse) : Enumerable.Empty<FileSystemPath>();

    public bool Equals(FileSystemPath other) => other != null && string.Equals(FullPath, other.FullPath, StringComparison.Ordinal);
    public override bool Equals(object obj) => Equals(obj as FileSystemPath);
    public override int GetHashCode() => FullPath.GetHashCode();
    public override string ToString() => FullPath;

    public static FileSystemPath operator /(FileSystemPath path, RelativePath relative) => path.Combine(relative.Path);

    public static FileSystemPath operator /(FileSystemPath path, string name) => path.Combine(name);

    public static bool operator ==(FileSystemPath a, FileSystemPath b) => ReferenceEquals(a, b) || (a is object && a.Equals(b));
    public static bool operator !=(FileSystemPath a, FileSystemPath b) => !(a == b);
  }
}
