/*
 * Writes user-facing console output, log entries and TeamCity service messages, and notifies
 * status listeners. Direct messages go straight to the console. Status messages are logged,
 * printed in colour or as TeamCity service messages, and then passed unprefixed to every
 * registered listener. Internal messages and exceptions go only to the logger.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend
{
  internal class MessageWriter : IMessageWriter
  {
    private readonly ILogger myLogger;
    private readonly bool myIsRunningUnderTeamCity;

    /// <summary>
    /// Filled through AddStatusListener; each listener is added for the lifetime it is given.
    /// </summary>
    private readonly List<Action<Status, string>> myStatusListeners = new List<Action<Status, string>>();

    public MessageWriter(ILogger logger, bool isRunningUnderTeamCity)
    {
      myLogger = logger;
      myIsRunningUnderTeamCity = isRunningUnderTeamCity;
    }
    
    public void WriteDirectMessage(string message, params object[] args)
    {
      // The message is a composite format string filled from args.
      Console.WriteLine(message, args);
    }

    public void WriteStatusMessage(Status status, string message, params object[] args)
    {
      // Listeners get the formatted text without the product prefix; the console gets the prefixed
      // version.
      var rawMessage = string.Format(message, args);
      var fullMessage = "[JetBrains dotCover] " + string.Format(message, args);
      
      // The logger receives the unformatted template and its arguments.
      myLogger.Info(message, args);
      // Under TeamCity only Normal messages stay plain text; warnings and errors become service messages so
      // the build reports them.
      if (!myIsRunningUnderTeamCity || status == Status.Normal)
      {
        if (status == Status.Error)
          Console.ForegroundColor = ConsoleColor.Red;
        if (status == Status.Warning)
          Console.ForegroundColor = ConsoleColor.Yellow;

        // Only Normal messages carry a bracketed timestamp.
        Console.WriteLine(fullMessage + (status == Status.Normal ? string.Format(" [{0}]", DateTime.Now) : string.Empty));
        // Resets the colour after each line so red or yellow does not spill into later output.
        Console.ResetColor();
      }
      else
        Console.WriteLine("##teamcity[message text='{0}' status='{1}']",
          EscapeTeamCityMessage(fullMessage), status == Status.Warning ? "WARNING" : "ERROR");
      
      // Listeners run after the console write, in registration order.
      foreach (var statusListener in myStatusListeners) 
        statusListener(status, rawMessage);
    }

    public void WriteInternalMessage(string message, params object[] args)
    {
      myLogger.Info(message, args);
    }

    public void WriteInternalMessage(string message)
    {
      myLogger.Info(message);
    }

    public void WriteInternalException(Exception exception)
    {
      myLogger.Error(exception);
    }

    public void AddStatusListener(Lifetime lifetime, Action<Status, string> listener)
    {
      myStatusListeners.Add(lifetime, listener);
    }

    /// <summary>
    /// Applies TeamCity's service-message escaping, with '|' as the escape character. For example
    /// "it's [ok]" becomes "it|'s |[ok|]", and 'é' (0xE9) becomes "|0x00E9".
    /// </summary>
    public string EscapeTeamCityMessage(string message)
    {
      // Doubling the length covers the common two-character escapes; the builder grows if longer
      // escapes for non-ASCII characters exceed it.
      var sb = new StringBuilder(message.Length * 2);

      foreach (var character in message)
        switch (character)
        {
          case '|':
            sb.Append("||");
            break;
          case '\'':
            sb.Append("|'");
            break;
          case '\n':
            sb.Append("|n");
            break;
          case '\r':
            sb.Append("|r");
            break;
          case '[':
            sb.Append("|[");
            break;
          case ']':
            sb.Append("|]");
            break;
          case '\x0085':
            sb.Append("|x");
            break;
          case '\x2028':
            sb.Append("|l");
            break;
          case '\x2029':
            sb.Append("|p");
            break;
          default:
            // Every non-ASCII character is written as "|0x" plus four uppercase hex digits.
            if (character >= 128)
              sb.AppendFormat("|0x{0:X4}", (ushort) character);
            else
              sb.Append(character);
            break;
        }

      return sb.ToString();
    }
  }
}
