/*
 * Builds the command line for launching a task runner: an executable path resolved next to the
 * server assembly, and three quoted arguments giving the loopback address, the unit test server
 * port and the run id.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using JetBrains.Util;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend.UnitTesting
{
  internal static class TaskRunnerHelpers
  {
    public static string GetTaskRunnerExecutablePath(string taskRunnerName)
    {
      var assemblyPath = FileSystemPath.Parse(Assembly.GetExecutingAssembly().Location);
      var path = (assemblyPath.Directory / taskRunnerName).FullPath;
      var baseDirectory = Path.GetFullPath(assemblyPath.Directory.FullPath);
      if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
        baseDirectory += Path.DirectorySeparatorChar;
      // Rejects names such as "..\x.exe" that resolve outside the server directory; the separator
      // appended above stops a sibling folder like "C:\srv2" from passing as the prefix "C:\srv".
      if (!Path.GetFullPath(path).StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
        throw new ArgumentException(string.Format("Task runner '{0}' is not located in the server directory", taskRunnerName), "taskRunnerName");
      return path;
    }

    public static string GetTaskRunnerArguments(int unitTestServerPortNumber, string runId)
    {
      return string.Format("\"{0}\" \"{1}\" \"{2}\"", IPAddress.Loopback, unitTestServerPortNumber, runId);
    }
  }
}
