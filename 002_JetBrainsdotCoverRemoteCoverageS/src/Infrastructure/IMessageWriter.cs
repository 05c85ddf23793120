/*
 * Output sink with separate methods for ordinary, interactive-user and internal messages, each
 * taking a message plus params arguments, and one for internal exceptions.
 */
using System;

namespace JetBrains.dotCover.RemoteCoverageServer.Infrastructure
{
  internal interface IMessageWriter
  {
    void WriteMessage(string message, params object[] args);
    void WriteInteractiveUserMessage(string message, params object[] args);
    void WriteInternalMessage(string message, params object[] args);
    void WriteInternalException(Exception exception);
  }
}
