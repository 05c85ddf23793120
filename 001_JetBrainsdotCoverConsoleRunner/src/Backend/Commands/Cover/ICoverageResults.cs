/*
 * Outcome of a coverage run: snapshot paths, a non-null error list and a nullable flag for whether
 * the log showed a graceful finish.
 */
using JetBrains.Annotations;
using JetBrains.dotCover.Workspace.Diagnostics;
using JetBrains.Util;
using JetBrains.Util.DataStructures;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  public interface ICoverageResults
  {
    FileSystemPath[] Snapshots { get; }
    [NotNull]
    string[] Errors { get; }
    bool? GracefulFinishAccordingToLog { get; }
  }
}
