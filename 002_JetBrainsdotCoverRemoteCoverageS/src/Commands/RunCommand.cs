/*
 * Runs the server in the foreground. It builds a simple dotCover host, starts the updates checker
 * and the server, then blocks in the host's message loop until Ctrl-C asks it to stop. Any
 * exception is reported, with a pointer to the log file when file logging is on, and becomes the
 * CANT_EXEC_COMMAND exit code.
 */
using System;
using System.Threading;
using JetBrains.Application.Hosting;
using JetBrains.Common.Util;
using JetBrains.DataFlow;
using JetBrains.dotCover.RemoteCoverageServer.Backend;
using JetBrains.dotCover.RemoteCoverageServer.Infrastructure;
using JetBrains.dotCover.RemoteCoverageServer.Startup;
using JetBrains.dotCover.Shared.DotCoverHost;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.Util.Logging;


namespace JetBrains.dotCover.RemoteCoverageServer.Commands
{
  internal class RunCommand : IRemoteCoverageServerCommand
  {
    public static readonly RunCommand Instance = new RunCommand();


    private RunCommand() {}


    #region IRemoteCoverageServerCommand members

    public string Name
    {
      get { return "run"; }
    }


    public string ShortName
    {
      get { return "r"; }
    }


    /// <summary>
    /// Console mode needs no elevation, unlike the start, stop and uninstall commands.
    /// </summary>
    public bool RequiresElevatedPrivileges
    {
      get { return false; }
    }


    public int Execute(IHostCommandLine commandLine, IMessageWriter messageWriter)
    {
      try
      {
        // Disposing at the end of the block terminates everything created under this lifetime,
        // including the checker and the host it was passed to.
        using (var mainLifetimeDefinition = new TransientLifetime())
        {
          messageWriter.WriteInteractiveUserMessage("Initializing components...");

          IDotCoverHost host = DotCoverHostsFactory.CreateSimpleHost(mainLifetimeDefinition, commandLine);
          ILightContainer hostContainer = host.GetContainer();


          messageWriter.WriteInternalMessage("Remote Coverage Server is going to start in console mode.");
          
          // Start checker before starting server so timeout won't pass before server starts and we don't skip timeout.
          RemoteCoverageServerUpdatesChecker.StartChecking(mainLifetimeDefinition, hostContainer);

          // The server gets its own lifetime under the main one so Ctrl-C can end the server
          // alone while the host keeps running its message loop until shutdown; the main one ends
          // it on any other way out.
          var serverLifetimeDefinition = Lifetime.Define(mainLifetimeDefinition);

          RemoteCoverageServerStarter.Start(serverLifetimeDefinition.Lifetime, hostContainer, messageWriter);

          messageWriter.WriteInteractiveUserMessage("Press Ctrl-C to stop server...");

          // The flag is shared by every invocation of the Ctrl-C handler below.
          int shutdownRequested = 0;
          Console.CancelKeyPress += (sender, e) =>
            {
              // Cancelling the event keeps the process alive, so the message loop can return and
              // the using block can run.
              e.Cancel = true;

              // Only the first Ctrl-C acts. CompareExchange makes later presses, which may arrive
              // on other threads, return at once.
              if (Interlocked.CompareExchange(ref shutdownRequested, 1, 0) != 0)
                return;

              messageWriter.WriteMessage("Waiting for server to stop...");
              // The server lifetime ends before the host is asked to leave its loop, so the server
              // stops first.
              serverLifetimeDefinition.Terminate();
              host.RequestShutdown();
            };

          // Blocks until RequestShutdown, or another shutdown, ends the loop.
          host.RunMessageLoop();

          messageWriter.WriteMessage("Server is stopped.");
          return ErrorCode.NORMAL_RUN.AsInt32();
        }
      }
      catch (Exception e)
      {
        messageWriter.WriteInternalException(e);
        messageWriter.WriteInteractiveUserMessage("Error occured: {0}.", e.Message);

        if (Logger.IsFileLoggingEnabled)
        {
          messageWriter.WriteInteractiveUserMessage("Please see log file '{0}' for more details.", Logger.LogFileName);
        }

        return ErrorCode.CANT_EXEC_COMMAND.AsInt32();
      }
    }


    #endregion
  }
}
