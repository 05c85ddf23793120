/*
 * Entry point. It parses the arguments, sets up path conversion and logging, picks the command
 * factory by name, optionally merges an XML configuration, then creates and runs the command. Any
 * exception goes to ExceptionsHandler, which turns it into the exit code. Otherwise the exit code
 * is whatever the command left in the context. All of this runs inside a "Main" lifetime that is
 * disposed before the exit code is logged.
 */
using System;
using JetBrains.Common.Util;
using JetBrains.Common.Util.TeamCity;
using JetBrains.dotCover.ConsoleRunner.Backend;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.ConsoleRunner.CommandLineParser;
using JetBrains.dotCover.ConsoleRunner.Startup;
using JetBrains.dotCover.Shared.ConsoleTools;
using JetBrains.Util;
using JetBrains.Util.Concurrency;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.ConsoleRunner
{
  internal static class ConsoleRunnerProgram
  {
    private const string EntryPointName = "Console Runner";

    [STAThread]
    public static int Main(string[] args)
    {
      JetThreadApartment.STAThread();

      Console.WriteLine(ConsoleGreeting.GetGreeting(EntryPointName));
      Console.WriteLine(ConsoleGreeting.Copyright);

      // The TeamCity flag goes both to the message writer and to the context.
      var isRunningUnderTeamCity = TeamCityDetector.IsUnderTeamCity();
      var mainLogger = Logger.GetLogger("Main");
      var messageWriter = new MessageWriter(mainLogger, isRunningUnderTeamCity);

      int exitCode;
      // Disposing this lifetime at the end of the using block also ends the lifetime given to any
      // host the context created.
      using (var mainThreadLifetimeDefinition = new TransientLifetime("Main"))
      {
        try
        {
          var startupDirectory = FileSystemUtil.GetCurrentDirectory();
          // On Windows, keys may start with "/" or "--" and use ':' or '='. Elsewhere, only "--"
          // is a prefix, and a value may also follow as the next token.
          var parsedCommandLine = (PlatformUtil.IsRunningUnderWindows
            ? new UniversalCommandLineParser(
              CommandLineConstants.DotCoverWindowsKeyPrefixes,
              CommandLineConstants.DotCoverWindowsKeyValueSeparators,
              CommandLineConstants.AdditionalArgsSeparator)
            : new UniversalCommandLineParser(
              CommandLineConstants.DotCoverUnixKeyPrefixes,
              CommandLineConstants.DotCoverUnixKeyValueSeparators,
              CommandLineConstants.AdditionalArgsSeparator))
            .ParseCommandLine(args);
          var commandLineParametersBag = CommandLineParametersBag.FromCommandLine(parsedCommandLine);

          // UseEnvVarsInPaths defaults to true when absent.
          var useEnvVarsInPathsParameter = new BoolParameter(commandLineParametersBag, "UseEnvVarsInPaths");
          var pathConverter = new PathConverter(startupDirectory, useEnvVarsInPathsParameter.GetValueSafe(true));

          // Logging is set up from the command-line bag before the first internal message is
          // written.
          ConsoleRunnerLoggerInitializer.Initialize(
            EntryPointName,
            commandLineParametersBag,
            startupDirectory,
            pathConverter);

          messageWriter.WriteInternalMessage($"Command line: {Environment.CommandLine}");

          var context = CommandExecutionContextFactory.Create(
            mainThreadLifetimeDefinition,
            startupDirectory,
            parsedCommandLine,
            pathConverter,
            messageWriter,
            isRunningUnderTeamCity);

          var commandNameParameter = new CommandNameParameter(commandLineParametersBag);
          // Fails validation when no command name was given.
          commandNameParameter.ValidateHasValue();

          var commandFactory = CommandsRegistry.TryGetCommandFactory(commandNameParameter.Value);
          // An unknown name, like a command unsupported on this platform, is thrown here and
          // reaches the exit code through the catch block.
          if (commandFactory == null)
            throw new ValidationException($"Unknown command '{commandNameParameter.Value}'");

          if (!commandFactory.IsSupportedForPlatform(PlatformUtil.RuntimePlatform))
            throw new PlatformUnsupportedCommandException(commandNameParameter.Value);

          // Holds the command-line bag alone unless the command accepts XML configuration and a
          // config file was given.
          IParametersBag combinedParametersBag = commandLineParametersBag;

          if (commandFactory.SupportsXmlConfiguration)
          {
            var xmlConfigFileParameter = new XmlConfigurationFileParameter(commandLineParametersBag, context.PathConverter);
            if (xmlConfigFileParameter.HasValue)
            {
              combinedParametersBag = new XmlAndCommandLineParametersBag(
                commandLineParametersBag,
                xmlConfigFileParameter.Value,
                context);

              // The path converter receives the config file's directory only after the combined
              // bag has been built.
              pathConverter.SetXmlFileDirectory(xmlConfigFileParameter.Value.Directory);
            }
          }

          messageWriter.WriteInternalMessage("Creating command...");
          var command = commandFactory.CreateCommand(commandNameParameter.Value, context, combinedParametersBag);

          // Runs after CreateCommand, so parameters read while the command is being built count as
          // used.
          combinedParametersBag.ReportUnusedParameters(context.MessageWriter);

          messageWriter.WriteInternalMessage("Executing command...");
          command.Execute();

          // Still Ok unless the command changed it.
          exitCode = context.ExitCode;
        }
        catch (Exception e)
        {
          exitCode = ExceptionsHandler.HandleException(e, messageWriter);
        }
      }

      // Logged after the Main lifetime has been disposed.
      mainLogger.Info($"Console Runner exit code: {exitCode}");
      return exitCode;
    }
  }
}
