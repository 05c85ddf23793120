/*
 * Creates the directory that will hold a file and passes any failure to the caller's handler.
 */
using System;
using System.IO;
namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands
{
  static internal class FileNameUtil
  {
    static public void EnsureDirectoryExists(string fileName, Action<Exception, string> exceptionHandler)
    {
      string dir = null;
      try
      {
        dir = Path.GetDirectoryName(fileName);
        // A bare file name such as out.xml has an empty directory part, so nothing is created. If
        // GetDirectoryName itself throws, the handler receives null as the directory.
        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
        {
          Directory.CreateDirectory(dir);
        }
      }
      catch (Exception e)
      {
        exceptionHandler.Invoke(e, dir);
      }
    }
  }
}
