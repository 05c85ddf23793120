/*
 * Keeps a registry of connected clients keyed by client id, each paired with the WCF callback
 * channel captured when it registered. A background thread pings every registered client once per
 * interval and drops any client whose ping throws. Removal by either path, explicit unregister or
 * a failed ping, fires ClientIsUnavailable with the client id after the lock is released. Ending
 * the lifetime sets the stop event and then blocks until the ping thread reports that it has
 * exited.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.dotCover.RemoteCoverageServer.Api;
using JetBrains.dotCover.RemoteCoverageServer.Api.Callbacks;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend.Services
{
  [ShellComponent]
  internal class ClientRegistrationService : IClientRegistrationService, IClientsAvailabilityTracker
  {
    /// <summary>
    /// Milliseconds: 60 * 1000 = 60000, so one ping round starts each minute, and the first one
    /// starts a minute after construction.
    /// </summary>
    private const int PingClientsInterval = 60 * 1000;
    private readonly object myClientsAccess = new object();
    private readonly IDictionary<string, IClientRegistrationServiceCallbackContract> myClients = new Dictionary<string, IClientRegistrationServiceCallbackContract>();
    private readonly ILogger myLogger;
    private readonly ManualResetEvent myStopPingRoutineEvent;
    private readonly ManualResetEvent myPingRoutineStoppedEvent;
    private readonly ISignal<string> myClientIsUnavailable;

    public ClientRegistrationService([NotNull] Lifetime lifetime, [NotNull] ILoggerProvider loggerProvider)
    {
      if (lifetime == null) throw new ArgumentNullException("lifetime");
      if (loggerProvider == null) throw new ArgumentNullException("loggerProvider");
      myLogger = loggerProvider.GetLogger(GetType());

      myStopPingRoutineEvent = new ManualResetEvent(false);
      myPingRoutineStoppedEvent = new ManualResetEvent(false);
      myClientIsUnavailable = new Signal<string>(lifetime, "ClientRegistrationService.ClientIsUnavailable");

      // Termination blocks until the ping loop exits. The stop event is checked only between
      // rounds, so a round already in progress finishes first.
      lifetime.AddAction(() =>
      {
        myStopPingRoutineEvent.Set();
        myPingRoutineStoppedEvent.WaitOne();
      });
      // A background thread does not keep the process alive on its own.
      var pingClientsThread = new Thread(PingClientsRoutine) {IsBackground = true};
      pingClientsThread.Start();
    }

    public void RegisterClient(string clientId)
    {
      lock (myClientsAccess)
      {
        // A duplicate id is rejected, and the channel that is already stored is kept.
        if (myClients.ContainsKey(clientId))
          throw new ApplicationException(string.Format("Client with id '{0}' already exists", clientId));
        // Reads the channel from the current WCF operation, so this must run inside a service call
        // from that client.
        myClients[clientId] = OperationContext.Current.GetCallbackChannel<IClientRegistrationServiceCallbackContract>();
        myLogger.Trace("Client '{0}' registered", clientId);
      }
    }

    public void UnregisterClient(string clientId)
    {
      if (TryRemoveClient(clientId))
        myLogger.Trace("Client '{0}' unregistered", clientId);
    }

    public ISignal<string> ClientIsUnavailable => myClientIsUnavailable;

    private bool TryRemoveClient(string clientId)
    {
      lock (myClientsAccess)
      {
        if (!myClients.ContainsKey(clientId)) return false;
        myClients.Remove(clientId);
      }

      // Fired outside the lock so subscribers do not run while holding myClientsAccess. Only the
      // call that actually removed the entry fires it, so an unregister racing a failed ping
      // signals once.
      myClientIsUnavailable.Fire(clientId);
      return true;
    }

    private void PingClientsRoutine()
    {
      try
      {
        while (true)
        {
          // Returns true as soon as stop is requested, and false after the full interval elapses.
          if (myStopPingRoutineEvent.WaitOne(PingClientsInterval))
            return;

          IDictionary<string, IClientRegistrationServiceCallbackContract> clients;
          lock (myClientsAccess)
          {
            // Pings go to a copy, so slow remote calls run without the lock, and registrations
            // made mid-round cannot disturb the enumeration.
            clients = new Dictionary<string, IClientRegistrationServiceCallbackContract>(myClients);
          }

          foreach (var pair in clients)
          {
            // Yields the rest of the time slice between pings.
            Thread.Sleep(0);
            try
            {
              myLogger.Trace("Ping client '{0}'", pair.Key);
              pair.Value.CheckClientAvailability();
            }
            catch (Exception ex)
            {
              // The exception is logged only if this ping removed the client. If the client was
              // unregistered meanwhile, the error is dropped.
              if (TryRemoveClient(pair.Key))
                myLogger.LogExceptionSilently(ex);
            }
          }
        }
      }
      finally
      {
        // Set even if the loop throws; otherwise the lifetime action above would wait forever.
        myPingRoutineStoppedEvent.Set();
      }
    }
  }
}
