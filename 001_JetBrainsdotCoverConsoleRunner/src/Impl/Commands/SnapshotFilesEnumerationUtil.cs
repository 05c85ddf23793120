/*
 * Turns a user-given source into coverage snapshot index files and lists the files that belong to
 * one index. A source is first tried as snapshot storage whose header number equals a fixed
 * constant. If that fails, it is read as an XML coverage-results descriptor and that descriptor's
 * index-file list is returned. Sibling files are found by name prefix in the index file's
 * directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.dotCover.ConsoleRunner.Util;
using JetBrains.Profiler.Snapshot.Storage;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands
{
  internal static class SnapshotFilesEnumerationUtil
  {
    private const uint CoverageSnapshotMagic = 1447253060u;

    public static IEnumerable<string> GetIndexFiles(string sourceFile)
    {
      if (IsSupportedSnapshotType(sourceFile))
        return new[] { sourceFile };

      CoverageResult coverageResult;
      try
      {
        coverageResult = ConsoleRunnerXmlUtil.ReadEntity<CoverageResult>(sourceFile);
      }
      catch (IOException e)
      {
        throw new ApplicationException(string.Format("Failed to read contents of the file '{0}'. {1}", sourceFile, e.Message), e);
      }
      catch (Exception e)
      {
        throw new ApplicationException(string.Format("File '{0}' is nor a snapshot in supported format, nor a coverage results descriptor", sourceFile), e);
      }

      // A descriptor without an index-file list yields an empty sequence, and callers decide what
      // an empty result means.
      return coverageResult.IndexFiles ?? Enumerable.Empty<string>();
    }

    /// <summary>
    /// Any failure to open the file as snapshot storage counts as "not a snapshot", so the caller
    /// falls back to the descriptor path.
    /// </summary>
    private static bool IsSupportedSnapshotType(string sourceFile)
    {
      try
      {
        using (var storage = SnapshotUtil.Open(sourceFile))
          return storage.Magic == CoverageSnapshotMagic;
      }
      catch
      {
        return false;
      }
    }

    public static IEnumerable<string> GetFileNames(string indexFile)
    {
      Logger.LogMessage("Obtaining list of snapshot files for index file '{0}'", indexFile);

      // A bare file name has no directory part, and the empty string keeps Path.Combine working;
      // it is searched as the current directory.
      var dir = Path.GetDirectoryName(indexFile) ?? string.Empty;
      var searchDir = dir.Length == 0 ? "." : dir;
      // Example: for out\cov.idx the pattern cov.idx.* is searched in out, and results come back
      // as paths like out\cov.idx.1. For a bare cov.idx the results come back as bare names,
      // because they are combined with the empty dir.
      var searchPattern = Path.GetFileName(indexFile) + ".*";
      if (!Directory.Exists(searchDir))
      {
        Logger.LogMessage("Directory '{0}' doesn't exist. Considering list of snapshot files as empty.", dir);
        return Enumerable.Empty<string>();
      }

      var fileNames = Directory.GetFiles(searchDir, searchPattern).Select(fileName => Path.Combine(dir, Path.GetFileName(fileName))).ToArray();
      Logger.LogMessage("Resulting file list: {0}", string.Join(", ", fileNames));
      return fileNames;
    }
  }
}
