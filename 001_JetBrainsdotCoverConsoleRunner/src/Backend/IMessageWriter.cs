/*
 * Output channel of the runner: direct, status and internal messages, exceptions, and listeners
 * that receive each status message while a lifetime lasts.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.ConsoleRunner.Backend
{
  public enum Status
  {
    Normal,
    Warning,
    Error
  }

  public interface IMessageWriter
  {
    [StringFormatMethod("message")]
    void WriteDirectMessage([NotNull] string message, [NotNull] params object[] args);

    [StringFormatMethod("message")]
    void WriteStatusMessage(Status status, [NotNull] string message, [NotNull] params object[] args);

    [StringFormatMethod("message")]
    void WriteInternalMessage([NotNull] string message, [NotNull] params object[] args);

    [StringFormatMethod("message")]
    void WriteInternalMessage([NotNull] string message);

    void WriteInternalException([NotNull] Exception exception);

    /// <summary>
    /// StatusMessagesListener uses this to gather warnings and errors.
    /// </summary>
    void AddStatusListener(Lifetime lifetime, Action<Status, string> listener);
  }
}
