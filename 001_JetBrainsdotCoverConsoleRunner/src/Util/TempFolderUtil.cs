/*
 * Checks that the system temp folder exists and is writable. It creates the folder if it is
 * missing, then probes it with an empty file. Each failure becomes a CommandExecutionException
 * that wraps the original error.
 */
using System;
using System.IO;

namespace JetBrains.dotCover.ConsoleRunner.Util
{
  public static class TempFolderUtil
  {
    public static void EnsureTempFolderAvailable()
    {
      string tempPath = Path.GetTempPath();
      if (!Directory.Exists(tempPath))
      {
        try
        {
          Directory.CreateDirectory(tempPath);
        }
        catch (Exception e)
        {
          throw new CommandExecutionException(
            string.Format("Temp folder '{0}' doesn't exist and can't be created automatically", tempPath), e);
        }
      }

      // A fresh GUID name keeps the probe from colliding with an existing file.
      string tempFile = Path.Combine(tempPath, Guid.NewGuid().ToString());

      try
      {
        try
        {
          File.Create(tempFile).Dispose();
        }
        catch (UnauthorizedAccessException e)
        {
          throw new CommandExecutionException("Temp folder has no write permissions. " + e.Message, e);
        }
        catch (Exception e)
        {
          throw new CommandExecutionException("Failed to create temp file in temp folder. " + e.Message, e);
        }
      }
      finally
      {
        // Cleanup errors are swallowed so they never replace the probe's own exception. If
        // creation failed, the file may not exist here.
        try
        {
          File.Delete(tempFile);
        }
        catch
        {
        }
      }
    }
  }
}
