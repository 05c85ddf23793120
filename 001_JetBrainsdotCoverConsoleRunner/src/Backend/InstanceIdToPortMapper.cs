/*
 * Maps a dotCover instance ID to a TCP port through one small file per ID in a shared temp folder.
 * SaveInstancePort creates the file, writes the port, and keeps it open and locked until its
 * lifetime ends. InstanceExists probes that lock to tell a live owner from a stale file.
 * TryGetInstancePort reads the stored number back.
 */
using System;
using System.IO;
using System.Text;
using JetBrains.Extension;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.ConsoleRunner.Backend
{
  internal static class InstanceIdToPortMapper
  {
    /// <summary>
    /// Shared by all three operations, so every process using the same ID finds the same file.
    /// </summary>
    private static readonly FileSystemPath ourInstancesDirectory =
      CompanySpecificFolderLocations.TempFolder / "DotCoverInstances";

    private static readonly ILogger ourLogger = Logger.GetLogger(typeof(InstanceIdToPortMapper));

    public static bool InstanceExists(string instanceId)
    {
      var instanceFilePath = ourInstancesDirectory / GetInstanceFileName(instanceId);
      // No file means no instance has registered this ID, or its owner's lifetime has ended and
      // deleted the file.
      if (!instanceFilePath.ExistsFile)
        return false;

      try
      {
        // The owner keeps the file open for write, so opening it for write fails while the
        // instance is alive. A successful open means a stale file with no running owner.
        // Mono does not keep share modes across processes, so the owner's lock is tried as well.
        using (var stream = instanceFilePath.OpenStream(FileMode.Open, FileAccess.Write))
        {
          stream.Lock(0, 1);
          return false;
        }
      }
      catch(Exception e) when(e is UnauthorizedAccessException || e is IOException)
      {
        // Failing to open or lock the file means another process still holds it, so the instance
        // is treated as running.
        return true;
      }
    }

    public static void SaveInstancePort(Lifetime lifetime, string instanceId, int port)
    {
      var instanceFilePath = ourInstancesDirectory / GetInstanceFileName(instanceId);
      // The file is removed when the lifetime ends, even if the write below fails.
      lifetime.OnTermination(() => instanceFilePath.DeleteFile());

      if (!ourInstancesDirectory.ExistsDirectory)
        ourInstancesDirectory.CreateDirectory();

      try
      {
        var stream = instanceFilePath.OpenStream(FileMode.Create, FileAccess.Write);
        // The stream stays open until the lifetime terminates; that open handle and lock are what
        // make InstanceExists return true.
        lifetime.OnTermination(stream);
        stream.Lock(0, 1);

        stream.WriteUtf8(port.ToString());
        // Flushing through to disk lets another process read the port as soon as this method
        // returns.
        stream.Flush(true);
      }
      catch(Exception e) when(e is UnauthorizedAccessException || e is IOException)
      {
        // An open or lock failure here means a live owner already holds the file for this ID.
        throw new CommandExecutionException("Specified instance ID is already in use: '" + instanceId + "'");
      }
    }

    public static bool TryGetInstancePort(string instanceId, out int port)
    {
      port = 0;
      try
      {
        var instanceFilePath = ourInstancesDirectory / GetInstanceFileName(instanceId);
        // A missing file, a read error or text that is not an integer all yield false with port 0.
        return int.TryParse(instanceFilePath.ReadAllText2(Encoding.UTF8).Text, out port);
      }
      catch (Exception e)
      {
        ourLogger.LogExceptionSilently(e);
        return false;
      }
    }

    private static string GetInstanceFileName(string instanceId)
    {
      // Each invalid file-name character becomes '_', so IDs that differ only in such characters
      // share one file.
      return instanceId.Replace(c => FileSystemDefinition.InvalidFileNameChars.Contains(c) ? '_' : c);
    }
  }
}
