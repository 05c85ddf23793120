/*
 * Turns an exception into console output and a process exit code. Every case first logs the full
 * exception through WriteInternalException, then prints a user-facing line and returns the
 * matching ExitCodes value.
 */
using System;

namespace JetBrains.dotCover.ConsoleRunner.Backend
{
  internal static class ExceptionsHandler
  {
    public static int HandleException(Exception e, IMessageWriter messageWriter)
    {
      switch (e)
      {
        case ValidationException ve:
          messageWriter.WriteInternalException(ve);
          // With an inner exception the outer message gets a trailing period and the inner message
          // follows on its own line.
          if (ve.InnerException == null)
            messageWriter.WriteDirectMessage(ve.Message);
          else
          {
            messageWriter.WriteDirectMessage(ve.Message + ".");
            messageWriter.WriteDirectMessage(ve.InnerException.Message);
          }
          messageWriter.WriteDirectMessage("Type 'dotCover help' for usage.");
          return ExitCodes.ValidationProblems;
        // PlatformUnsupportedCommandException and PlatformUnsupportedParameterException derive
        // from this type, so they also land here.
        case CommandExecutionException ce:
          messageWriter.WriteInternalException(ce);
          // With no inner exception this prints the message followed by ". " and nothing after it.
          messageWriter.WriteStatusMessage(Status.Error, ce.Message + ". " + ce.InnerException?.Message);
          return ExitCodes.ExecutionProblems;
        case TimeoutException _:
          messageWriter.WriteInternalException(e);
          messageWriter.WriteStatusMessage(Status.Error, "Command timed out");
          return ExitCodes.Timeout;
        // Any other exception type falls through to here.
        default:
          messageWriter.WriteInternalException(e);
          messageWriter.WriteStatusMessage(Status.Error, "Unhandled exception: " + e.Message);
          return ExitCodes.UnhandledException;
      }
    }
  }
}
