using System;
using JetBrains.DataFlow;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands
{
  /// <summary>
  /// Represents a message sink.
  /// </summary>
  internal interface IMessageWriter
  {
    /// <summary>
    /// Adds a message to output and/or console.
    /// </summary>
    /// <param name="message">The message to add.</param>
    /// <param name="args">An arguments array to substitute into the message.</param>
    void WriteDirectMessage(string message, params object[] args);

    /// <summary>
    /// Adds a status message to output and/or console.
    /// </summary>
    /// <param name="status">Message status type.</param>
    /// <param name="message">Message to add.</param>
    /// <param name="args">An arguments array to substitute into the message.</param>
    void WriteStatusMessage(Status status, string message, params object[] args);

    /// <summary>
    /// Adds an internal message to output or trace.
    /// </summary>
    /// <remarks>
    /// Is not eligible for printing to the console but will appear in the log file
    /// in case of diagnostic logging is enabled.
    /// </remarks>
    /// <param name="message">The message to trace.</param>
    /// <param name="args">An arguments array to substitute into the message.</param>
    void WriteInternalMessage(string message, params object[] args);

    /// <summary>
    /// Adds an internal message to output or trace.
    /// </summary>
    /// <remarks>
    /// Is not eligible for printing to the console but will appear in the log file
    /// in case of diagnostic logging is enabled.
    /// </remarks>
    /// <param name="message">The message to trace.</param>
    void WriteInternalMessage(string message);

    /// <summary>
    /// Adds a detailed exception message to output or trace.
    /// </summary>
    /// <param name="exception">The exception to trace.</param>
    void WriteInternalException(Exception exception);

    /// <summary>
    /// Message listener
    /// </summary>
    void AddStatusListener(Lifetime lifetime, Action<Status, string> listener);

    /// <summary>
    /// Escapes special symbols for TeamCity messages
    /// </summary>
    /// <param name="message">Message to escape</param>
    /// <returns>TeamCity-escaped message</returns>
    string EscapeTeamCityMessage(string message);
  }
}
