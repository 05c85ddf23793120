/*
 * Holds what a dotCover instance reports back: warning and error lists and a flag for an exceeded
 * timeout. The constructor assigns the passed lists directly.
 */
using System.Collections.Generic;

namespace JetBrains.dotCover.ConsoleRunner.Backend
{
  public class DotCoverInstanceResponse
  {
    public DotCoverInstanceResponse(List<string> warnings, List<string> errors, bool timeoutExceeded)
    {
      Warnings = warnings;
      Errors = errors;
      TimeoutExceeded = timeoutExceeded;
    }

    public List<string> Warnings { get; set; }
    public List<string> Errors { get; set; }
    public bool TimeoutExceeded { get; set; }
  }
}
