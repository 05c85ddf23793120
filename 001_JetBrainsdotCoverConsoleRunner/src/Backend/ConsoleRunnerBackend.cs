/*
 * Runs console commands behind a single exception barrier and builds the context they execute in.
 * HandleExceptions turns each failure kind into a console message and a negative exit code: -1 for
 * bad input, -2 for a failed command, -4 for a timeout and -10 for anything else.
 * InitializeAndCreateContext prints the greeting, stops if the build has expired, sets up logging,
 * and returns a CommandExecutionContext. That context holds a lazily created component container,
 * a path converter rooted at the startup directory, and a TeamCity flag. Both methods share the
 * static message writer, so internal logging and user-facing output go through the same object.
 */
using System;
using JetBrains.Application.Hosting;
using JetBrains.Common.Util.TeamCity;
using JetBrains.DataFlow;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.ConsoleRunner.Startup;
using JetBrains.dotCover.Shared;
using JetBrains.dotCover.Shared.ConsoleTools;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend
{
  internal static class ConsoleRunnerBackend
  {
    /// <summary>
    /// Shared by every call in this class and handed on to each CommandExecutionContext created
    /// here.
    /// </summary>
    private static readonly IMessageWriter ourMessageWriter = new ConsoleRunnerMessageWriter(false);

    public static int HandleExceptions(Func<int> callback)
    {
      try
      {
        return callback();
      }
      catch (ValidationException e)
      {
        ourMessageWriter.WriteInternalException(e);
        // With an inner exception, the outer message ends in a colon and the cause is printed on
        // its own line.
        if (e.InnerException == null)
        {
          ourMessageWriter.WriteDirectMessage(e.Message);
        }
        else
        {
          ourMessageWriter.WriteDirectMessage($"{e.Message}:");
          ourMessageWriter.WriteDirectMessage($"{e.InnerException.Message}");
        }

        // Only input errors get the usage hint, because they come from how the command line was
        // written.
        ourMessageWriter.WriteDirectMessage("Type 'dotCover help' for usage.");
        return -1;
      }
      catch (CommandExecutionException e)
      {
        ourMessageWriter.WriteInternalException(e);
        ourMessageWriter.WriteStatusMessage(Status.Error, $"{e.Message}. {e.InnerException?.Message}");
        return -2;
      }
      catch (TimeoutException e)
      {
        ourMessageWriter.WriteInternalException(e);
        ourMessageWriter.WriteStatusMessage(Status.Error, "Command timed out");
        return -4;
      }
      catch (Exception e)
      {
        ourMessageWriter.WriteInternalException(e);
        ourMessageWriter.WriteStatusMessage(Status.Error, "Unhandled exception: " + e.Message);
        return -10;
      }
      finally
      {
        // Runs on every path, including the success path, after any catch block has chosen the
        // exit code.
        ourMessageWriter.WriteInternalMessage("Console Runner execution finished");
      }
    }

    public static CommandExecutionContext InitializeAndCreateContext(string entryPointName, FileSystemPath startupDirectory, IParametersBag bag, Lifetime lifetime, IHostCommandLine commandLine)
    {
      Console.WriteLine(ConsoleGreeting.GetGreeting(entryPointName));
      Console.WriteLine(ConsoleGreeting.Copyright);
      // An expired build returns null instead of a context, so callers must check for null before
      // running a command.
      if (!HardcodedTimeBomb.ProductIsAllowedToRun())
      {
        Console.WriteLine("This pre-release product version has expired. Please install a more recent pre-release version, or a release version of the product.");
        return null;
      }

      ConsoleRunnerLoggerInitializer.Initialize(entryPointName, bag, startupDirectory);
      // The host and its container are not built until the context first asks for them, so
      // commands that never need components skip that cost.
      var lazyContainer = Lazy.Of(() => DotCoverHostsFactory.CreateSimpleHost(lifetime, commandLine).GetContainer(), false);

      ourMessageWriter.WriteInternalMessage($"Command line: {Environment.CommandLine}");

      var pathConverter = new PathConverter();
      // Relative paths given on the command line are resolved against the directory the runner was
      // started from.
      pathConverter.SetCommandLineDirectory(startupDirectory);

      return new CommandExecutionContext(ourMessageWriter, lazyContainer, pathConverter,
        TeamCityDetector.IsUnderTeamCity(), ExitCodes.Ok, lifetime);
    }
  }
}
