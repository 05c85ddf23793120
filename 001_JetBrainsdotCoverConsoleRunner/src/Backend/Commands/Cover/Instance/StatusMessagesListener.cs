/*
 * Collects Warning and Error status messages from the message writer for as long as the lifetime
 * lasts, and hands them out in batches; Normal messages are ignored. One lock guards both lists,
 * since writers and readers may be on different threads.
 */
using System.Collections.Generic;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Instance
{
  internal class StatusMessagesListener : IStatusMessagesSink
  {
    private readonly object myAccess = new object();
    private IList<string> myWarnings = new List<string>();
    private IList<string> myErrors = new List<string>();

    public StatusMessagesListener(Lifetime lifetime, IMessageWriter messageWriter)
    {
      messageWriter.AddStatusListener(lifetime, OnStatusMessage);
    }

    private void OnStatusMessage(Status status, string message)
    {
      switch (status)
      {
        case Status.Warning:
          lock (myAccess)
          {
            myWarnings.Add(message);
          }
          break;
        case Status.Error:
          lock (myAccess)
          {
            myErrors.Add(message);
          }
          break;
      }
    }

    public IEnumerable<string> GetNewWarnings()
    {
      lock (myAccess)
      {
        // Swapping in a fresh list under the lock gives the caller sole use of the old one, so
        // each message is returned once.
        var result = myWarnings;
        myWarnings = new List<string>();
        return result;
      }
    }

    public IEnumerable<string> GetNewErrors()
    {
      lock (myAccess)
      {
        var result = myErrors;
        myErrors = new List<string>();
        return result;
      }
    }
  }
}
