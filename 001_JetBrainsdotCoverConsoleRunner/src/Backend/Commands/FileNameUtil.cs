/*
 * Creates the parent directory of a path when it is missing. Any failure is wrapped in a
 * CommandExecutionException that names the entity and the directory. Paths with no directory part,
 * such as a bare file name or a root, are left as they are.
 */
using System;
using System.IO;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands
{
  internal static class FileNameUtil
  {
    public static void EnsureDirectoryExists(FileSystemPath path, string entityName)
    {
      string dirName = null;

      try
      {
        dirName = Path.GetDirectoryName(path.FullPath);

        if (!string.IsNullOrEmpty(dirName) && !Directory.Exists(dirName))
          Directory.CreateDirectory(dirName);
      }
      catch (Exception e)
      {
        throw new CommandExecutionException($"Failed to create {entityName} directory '{dirName}'", e);
      }
    }
  }
}
