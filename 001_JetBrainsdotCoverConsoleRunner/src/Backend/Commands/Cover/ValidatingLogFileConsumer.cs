/*
 * Keeps only the last log entry seen. Once the log is fully consumed, GracefulFinish becomes true
 * if that entry contains "Finished".
 */
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;

#nullable enable

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal class ValidatingLogFileConsumer : ILogFileConsumer
  {
    public void ConsumeEntry(string entry)
    {
      myLastEntry = entry;
    }

    public void LogFileFullyConsumed()
    {
      // Contains is an ordinal, case-sensitive substring test; an empty log leaves myLastEntry
      // null and the flag false.
      if (myLastEntry != null && myLastEntry.Contains(FinishedToken))
      {
        GracefulFinish = true;
      }
    }

    public bool GracefulFinish { get; private set; }

    private string? myLastEntry;
    private const string FinishedToken = "Finished";
  }
}
