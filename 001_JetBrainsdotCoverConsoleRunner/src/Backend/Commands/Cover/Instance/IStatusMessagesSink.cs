/*
 * Pull-style source of new warnings and errors; StatusMessagesListener returns, on each call, what
 * was gathered since the previous call.
 */
using System.Collections.Generic;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Instance
{
  internal interface IStatusMessagesSink
  {
    IEnumerable<string> GetNewWarnings();

    IEnumerable<string> GetNewErrors();
  }
}
