/*
 * Writes console runner messages to the console and to the log, and passes status messages on to
 * registered listeners. Status messages get a "[JetBrains dotCover]" prefix. Under TeamCity,
 * warnings and errors are printed as escaped TeamCity service messages instead of plain lines.
 * Listeners are registered together with a lifetime and receive the formatted text without the
 * prefix.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JetBrains.Common.Util;
using JetBrains.DataFlow;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands
{
  internal class ConsoleRunnerMessageWriter : IMessageWriter
  {
    private readonly bool myIsRunningUnderTeamCity;
    private readonly List<Action<Status, string>> myStatusListeners = new();

    public ConsoleRunnerMessageWriter(bool isRunningUnderTeamCity = false)
    {
      myIsRunningUnderTeamCity = isRunningUnderTeamCity;
    }

    public void WriteDirectMessage(string message, params object[] args)
    {
      Console.WriteLine(message, args);
    }

    public void WriteStatusMessage(Status status, string message, params object[] args)
    {
      var messageWithArgs = string.Format(message, args);
      var messageWithPrefix = string.Format("[JetBrains dotCover] {0}", string.Format(message, args));

      // Logs the raw format string and its arguments at INFO, whatever the status.
      Logger.LogMessage(LoggingLevel.INFO, message, args);
      // Normal messages always print as plain lines, even under TeamCity. Outside TeamCity, errors
      // print in red and warnings in yellow, and the color is reset after each line.
      if (!myIsRunningUnderTeamCity || status == Status.Normal)
      {
        if (status == Status.Error)
          Console.ForegroundColor = ConsoleColor.Red;
        if (status == Status.Warning)
          Console.ForegroundColor = ConsoleColor.Yellow;

        Console.WriteLine(messageWithPrefix);
        Console.ResetColor();
      }
      else
        Console.WriteLine("##teamcity[message text='{0}' status='{1}']", 
          EscapeTeamCityMessage(messageWithPrefix),
          status == Status.Warning ? "WARNING" : "ERROR");

      // Listeners are called for every status, Normal included, after the console output.
      foreach (var messageListener in myStatusListeners)
      {
        messageListener(status, messageWithArgs);
      }
    }

    public void WriteInternalMessage(string message, params object[] args)
    {
      Logger.LogMessage(LoggingLevel.INFO, message, args);
    }

    public void WriteInternalMessage(string message)
    {
      Logger.LogMessage(LoggingLevel.INFO, message);
    }

    public void WriteInternalException(Exception exception)
    {
      Logger.LogExceptionSilently(exception);
    }

    public void AddStatusListener(Lifetime lifetime, Action<Status, string> listener)
    {
      myStatusListeners.Add(lifetime, listener);
    }

    /// <summary>
    /// Escapes text for a TeamCity service message attribute. Line breaks, the quote, the bar and
    /// both brackets get a bar prefix. U+0085, U+2028 and U+2029 become |x, |l and |p. Any other
    /// character at 128 or above becomes |0x plus four hex digits, so 'é' (U+00E9) gives |0x00E9.
    /// </summary>
    public string EscapeTeamCityMessage(string message)
    {
      // Twice the input length is only the starting capacity; the builder grows when the
      // six-character hex escapes need more room.
      var result = new StringBuilder(message.Length * 2);

      foreach (var ch in message)
      {
        if (ch == '\n')
          result.Append("|n");
        else if (ch == '\r')
          result.Append("|r");
        /* Some escapes */
        else if (ch == '\'')
          result.Append("|'");
        else if (ch == '|')
          result.Append("||");
        else if (ch == '[')
          result.Append("|[");
        else if (ch == ']')
          result.Append("|]");
        /* Disallowed */
        else if (ch == '\u0085')
          result.Append("|x");
        else if (ch == '\u2028')
          result.Append("|l");
        else if (ch == '\u2029')
          result.Append("|p");
        /* Discouraged non-ASCII characters */
        else if (ch >= 128)
          result.AppendFormat("|0x{0:X4}", (ushort)ch);
        else
          result.Append(ch);
      }
      return result.ToString();
    }
  }
}
