/*
 * Rebuilds a process's command line from /proc/<pid>/cmdline. new char[1] splits on '\0', empty
 * pieces are dropped, and each argument is quoted where needed before they are joined with spaces.
 * Any exception is logged and gives null.
 */
using System;
using System.IO;
using System.Linq;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal static class LinuxProcessInfoHelper
  {
    public static string TryGetProcessCommandLineByPid(int pid)
    {
      try
      {
        using (var reader = File.OpenText($"/proc/{pid}/cmdline"))
        {
          return reader.ReadToEnd().Split(new char[1], StringSplitOptions.RemoveEmptyEntries)
            .Select(a => a.QuoteIfNeeded())
            .Join(" ");
        }
      }
      catch (Exception e)
      {
        JetBrains.Util.Logging.Logger.GetLogger(typeof(LinuxProcessInfoHelper)).LogExceptionSilently(e);
        return null;
      }
    }
  }
}
