// Stand-in for the profiler core's JetBrains.Profiler.Util and .Util.IO: registry locations it
// reads and its temporary files.
using System;
using System.IO;
using JetBrains.Util;

namespace JetBrains.Profiler.Util
{
  public static class RootRegistryPaths
  {
    public const string Mono = @"SOFTWARE\Mono";
  }
}

namespace JetBrains.Profiler.Util.IO
{
  /// <summary>A string written as its byte count and its bytes in the encoding.</summary>
  public static class StringIO<TEncoding> where TEncoding : System.Text.Encoding, new()
  {
    private static readonly TEncoding ourEncoding = new TEncoding();

    public static void Write(BinaryWriter writer, string value)
    {
      var bytes = ourEncoding.GetBytes(value);
      writer.Write(bytes.Length);
      writer.Write(bytes);
    }

    public static string ReadString(BinaryReader reader) => ourEncoding.GetString(reader.ReadBytes(reader.ReadInt32()));
  }

  public static class TempUtil
  {
    public static FileSystemPath TempPath => FileSystemPath.Parse(Path.GetTempPath());

    /// <summary>Creates an empty file with a new name in the directory; the extension may be empty.</summary>
    public static FileSystemPath CreateSpecificTempFile(FileSystemPath directory, string extension)
    {
      directory.CreateDirectory();
      var file = directory.Combine(NewName(extension));
      File.WriteAllBytes(file.FullPath, new byte[0]);
      return file;
    }

    /// <summary>Creates a directory with a new name in the directory; the suffix may be empty.</summary>
    public static FileSystemPath CreateSpecificTempDirectory(FileSystemPath directory, string suffix)
    {
      var dir = directory.Combine(Guid.NewGuid().ToString("N") + suffix);
      Directory.CreateDirectory(dir.FullPath);
      return dir;
    }

    private static string NewName(string extension) =>
      Guid.NewGuid().ToString("N") + (string.IsNullOrEmpty(extension) ? "" : "." + extension.TrimStart('.'));
  }
}
