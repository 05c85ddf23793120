/*
 * Console and service entry point. Main prints the greeting, stops if the pre-release time bomb
 * has expired and sets up logging. It then either hands control to the service control manager or
 * treats the single non-keyed argument as a command name. The command is looked up by full or
 * short name, checked for elevation and executed, and its return value becomes the exit code. Bad
 * arguments print help and return INVALID_PARAMETERS; failures return CANT_EXEC_COMMAND.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using JetBrains.Application.Hosting;
using JetBrains.dotCover.RemoteCoverageServer.Commands;
using JetBrains.dotCover.RemoteCoverageServer.Infrastructure;
using JetBrains.dotCover.RemoteCoverageServer.WinService;
using JetBrains.Annotations;
using JetBrains.dotCover.Shared;
using JetBrains.dotCover.Shared.ConsoleTools;
using JetBrains.Util;
using JetBrains.Util.Console;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.RemoteCoverageServer.Startup
{
  public static class RemoteCoverageServerProgram
  {
    [STAThread]
    public static int Main([NotNull] string[] args)
    {
      Console.WriteLine(ConsoleGreeting.GetGreeting(EntryPointName));
      Console.WriteLine(ConsoleGreeting.Copyright);

      if (!HardcodedTimeBomb.ProductIsAllowedToRun())
      {
        Console.WriteLine("This pre-release product version has expired. Please install a more recent pre-release version, or a release version of the product.");
        // An expired build still exits with NORMAL_RUN, not an error code.
        return ErrorCode.NORMAL_RUN.AsInt32();
      }

      IHostCommandLine commandLine = new HostCommandLine(FileSystemUtil.GetCurrentDirectory(), args);
      // Logging is set up before the service branch, so service runs and console runs use the same
      // log settings.
      RemoteCoverageServerLoggerInitializer.Initialize(EntryPointName, commandLine);

      // Under the service control manager there is no interactive session, so run as a service and
      // ignore any commands.
      // Mono never reports one; there mono-service runs Main in an app domain of its own.
      if (!Environment.UserInteractive && (!PlatformUtil.IsRunningOnMono || !AppDomain.CurrentDomain.IsDefaultAppDomain()))
      {
        ServiceBase.Run(new RemoteCoverageServerWinService());
        return ErrorCode.NORMAL_RUN.AsInt32();
      }

      // Console runs write WriteMessage text both to the console and to the Main logger.
      var messageWriter = new LogAndConsoleMessageWriter(Logger.GetLogger("Main"));
      messageWriter.WriteInternalMessage("Command line: {0}", StringUtil.Join(args, " "));

      // Keyed parameters such as LogFile or StartServer are not counted; only bare arguments are
      // taken as commands.
      if (commandLine.NonKeyedParameters.Count == 0)
      { // No commands in command line. 
        messageWriter.WriteMessage("Command not specified.");
        // Help runs under CatchIgnore, so a missing help resource cannot replace the
        // INVALID_PARAMETERS result with an exception.
        Logger.CatchIgnore(() => HelpCommand.Instance.Execute(commandLine, messageWriter));
        return ErrorCode.INVALID_PARAMETERS.AsInt32();
      }

      if (commandLine.NonKeyedParameters.Count > 1)
      { // More than one command. 
        messageWriter.WriteMessage("More than one command specified.");
        Logger.CatchIgnore(() => HelpCommand.Instance.Execute(commandLine, messageWriter));
        return ErrorCode.INVALID_PARAMETERS.AsInt32();
      }

      // Lowercasing makes matching case-insensitive for the lower-case names shown here: for
      // example, 'INSTALL' becomes 'install', and 'I' matches the install command's short name
      // 'i'.
      string commandName = commandLine.NonKeyedParameters[0].ToLowerInvariant();
      // The first registered command whose Name or ShortName equals the argument is chosen.
      IRemoteCoverageServerCommand command = RemoteCoverageServerCommandsRegistry.Commands.FirstOrDefault(c => c.Name.Equals(commandName) || c.ShortName.Equals(commandName));
      if (command == null)
      { // Unknown command. 
        messageWriter.WriteMessage("Unknown command.");
        Logger.CatchIgnore(() => HelpCommand.Instance.Execute(commandLine, messageWriter));
        return ErrorCode.INVALID_PARAMETERS.AsInt32();
      }

      // Elevation is checked before Execute, so a command that needs administrative rights never
      // starts without them.
      if (command.RequiresElevatedPrivileges && !ProcessUtil.IsRunningElevated())
      { // command requires elevated privileges, but current process does not have them. 
        messageWriter.WriteMessage("Administrative rights are required to execute the command.");
        return ErrorCode.CANT_EXEC_COMMAND.AsInt32();
      }

      try
      {
        // Commands report expected failures through their return code. Any exception is logged in
        // full and summarized to the user, and the program returns CANT_EXEC_COMMAND.
        return command.Execute(commandLine, messageWriter);
      }
      catch (Exception e)
      {
        messageWriter.WriteInternalException(e);
        messageWriter.WriteInteractiveUserMessage("Failed to execute command '{0}': {1}.", commandName, e.Message);
        return ErrorCode.CANT_EXEC_COMMAND.AsInt32();
      }
    }
    
    /// <summary>
    /// Message writer for console runs: WriteMessage goes to both console output and the logger,
    /// WriteInteractiveUserMessage only to the console, and internal messages and exceptions only
    /// to the log.
    /// </summary>
    private class LogAndConsoleMessageWriter : IMessageWriter
    {
      private readonly ILogger myLogger;
      
      public LogAndConsoleMessageWriter(ILogger logger)
      {
        myLogger = logger;
      }
      public void WriteMessage(string message, params object[] args)
      {
        OutputUtil.WriteLineOutput(message, args);
        myLogger.Info(message, args);
      }

      public void WriteInteractiveUserMessage(string message, params object[] args)
      {
        OutputUtil.WriteLineOutput(message, args);
      }

      public void WriteInternalMessage(string message, params object[] args)
      {
        myLogger.Info(message, args);
      }

      public void WriteInternalException(Exception exception)
      {
        myLogger.LogExceptionSilently(exception);
      }
    }

    #region Data
    private const string EntryPointName = "Remote Coverage Server";
    #endregion
  }
}
