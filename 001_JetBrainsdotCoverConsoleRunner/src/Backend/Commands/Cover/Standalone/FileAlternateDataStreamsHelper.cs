/*
 * Copies a file by reading all its bytes into memory and writing them to the target path.
 */
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal static class FileAlternateDataStreamsHelper
  {
    public static void CopyFileWithoutAlternateDataStreams(this FileSystemPath file, FileSystemPath targetFile)
    {
      targetFile.WriteAllBytes(file.ReadAllBytes());
    }
  }
}
