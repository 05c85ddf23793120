/*
 * Windows service wrapper around the server. OnStart creates a server lifetime and starts a
 * dedicated STA thread. That thread builds the simple host, starts update checks and the server,
 * signals completion, and then runs the host's message loop until shutdown. OnStart waits for the
 * signal and rethrows any startup error, so the start itself fails. OnStop terminates the server
 * lifetime, asks the host to shut down so the loop ends, and waits up to two minutes for the
 * thread. The lifetime, thread and host fields are shared by both callbacks and the thread.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using JetBrains.Application.Hosting;
using JetBrains.DataFlow;
using JetBrains.dotCover.RemoteCoverageServer.Backend;
using JetBrains.dotCover.RemoteCoverageServer.Infrastructure;
using JetBrains.dotCover.RemoteCoverageServer.Startup;
using JetBrains.Annotations;
using JetBrains.Common.Util;
using JetBrains.dotCover.Shared.DotCoverHost;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Lifetimes = JetBrains.DataFlow.Lifetimes;

namespace JetBrains.dotCover.RemoteCoverageServer.WinService
{
  internal class RemoteCoverageServerWinService : ServiceBase
  {
    public RemoteCoverageServerWinService()
    {
      // Uses the controller's constant, so the service that is installed and the service that runs
      // have the same name.
      ServiceName = RemoteCoverageServerWinServiceController.ServiceName;
      CanStop = true;
      AutoLog = true;
    }

    protected override void OnStart([CanBeNull] string[] args)
    {
      ILogger logger = null;
      try
      {
        // A second OnStart without an OnStop in between is rejected, because the fields hold only
        // one server.
        if (myServerLifetimeDefinition != null)
          throw new ApplicationException("Service is already started");
        // The server lifetime is nested in the eternal one and ends only when OnStop terminates
        // it; the shell lifetime below belongs to the thread.
        myServerLifetimeDefinition = Lifetime.Define(EternalLifetime.Definition);

        // The event and startError carry the startup outcome from the server thread back to
        // OnStart. The thread writes startError before Set, and OnStart reads it only after
        // WaitOne.
        ManualResetEvent startCompleted = new ManualResetEvent(false);
        Exception startError = null;

        myServerThread = new Thread(() =>
        {
          // Shell-level subscriptions such as the recurring update check live for this using block
          // and end when the thread finishes, after the message loop returns.
          using (var shellLifetimeDef = new TransientLifetime())
          {
            var lifetime = shellLifetimeDef.Lifetime;
            try
            {
              var commandLine = new HostCommandLine(FileSystemUtil.GetCurrentDirectory(), args);
              myHost = DotCoverHostsFactory.CreateSimpleHost(lifetime, commandLine);
              var hostContainer = myHost.GetContainer();

              var loggerProvider = hostContainer.GetComponent<ILoggerProvider>();
              logger = loggerProvider.GetLogger(GetType());

              logger.Info("Remote Coverage Server is going to start as Windows service.");

              RemoteCoverageServerUpdatesChecker.StartChecking(lifetime, hostContainer);

              // The server is tied to the service lifetime, not the shell lifetime, so OnStop's
              // Terminate stops the server before it asks the host's loop to end.
              RemoteCoverageServerStarter.Start(myServerLifetimeDefinition.Lifetime, hostContainer, new ServiceMessageWriter(logger));

              // Runs when OnStop terminates the lifetime.
              myServerLifetimeDefinition.Lifetime.AddAction(() => logger.Info("Waiting for server to stop..."));
            }
            catch (Exception e)
            {
              startError = e;
            }
            
            // Set is reached whether or not startup threw, so OnStart does not wait forever on a
            // failed start.
            startCompleted.Set();
            
            if (startError != null)
              return;

            // Blocks until RequestShutdown is called from OnStop; skipped when OnStop has already
            // shut the host down and cleared it.
            myHost?.RunMessageLoop();

            if (logger != null)
              logger.Info("Server is stopped.");
          }
        });

        // The host is created and its message loop runs on this STA thread, matching the STAThread
        // attribute on Main.
        myServerThread.SetApartmentState(ApartmentState.STA);
        myServerThread.Start();

        // Blocks the start request until the host is built and the server started, or until
        // startup has failed.
        startCompleted.WaitOne();

        if (startError != null)
          throw startError;
      }
      catch (Exception e)
      {
        if (logger != null)
          logger.Error(e);
        
        ExitCode = 1064;

        // Stop runs OnStop, which terminates the server lifetime and shuts down any host the
        // thread managed to create.
        Stop();
        throw;
      }
    }

    protected override void OnStop()
    {
      // Calling OnStop when no server is running throws.
      if (myServerLifetimeDefinition == null)
        throw new ApplicationException("Service is not started yet");

      // Terminating runs the lifetime's actions, including the waiting message, and stops the
      // server. Clearing the field lets a later OnStart pass its check.
      myServerLifetimeDefinition.Terminate();
      myServerLifetimeDefinition = null;

      if (myHost != null)
      {
        // RequestShutdown makes RunMessageLoop on the server thread return.
        myHost.RequestShutdown();
        myHost = null;
      }

      // Waits at most 120 seconds; if the thread has not finished by then, OnStop returns anyway.
      myServerThread.Join(TimeSpan.FromSeconds(120));
    }

    /// <summary>
    /// Message writer used inside the service. There is no console, so ordinary messages go to the
    /// service logger and interactive-only messages are dropped.
    /// </summary>
    private class ServiceMessageWriter : IMessageWriter
    {
      private readonly ILogger myLogger;
      
      public ServiceMessageWriter(ILogger logger)
      {
        myLogger = logger;
      }
      
      public void WriteMessage(string message, params object[] args)
      {
        WriteInternalMessage(message, args);
      }

      public void WriteInteractiveUserMessage(string message, params object[] args)
      {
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

    private LifetimeDefinition myServerLifetimeDefinition;
    private Thread myServerThread;
    private IDotCoverHost myHost;
    #endregion
  }
}
