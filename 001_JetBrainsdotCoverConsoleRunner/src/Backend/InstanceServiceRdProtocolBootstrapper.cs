/*
 * Sets up both ends of the Rd protocol named "DotCoverInstanceService" over a socket. Both ends
 * build reflection-based serializers and a Protocol on a socket wire. RunClient connects to an
 * endpoint and returns a proxy for IDotCoverInstance, waiting up to the timeout for the
 * connection. RunServer binds an IDotCoverInstanceImpl on a server wire and can report the port it
 * listens on.
 */
using System;
using System.Net;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Reflection;
using JetBrains.Threading;

namespace JetBrains.dotCover.ConsoleRunner.Backend
{
  internal static class InstanceServiceRdProtocolBootstrapper
  {
    private const string ProtocolName = "DotCoverInstanceService";

    public static IDotCoverInstance RunClient(
      Lifetime lifetime, IPEndPoint endpoint, TimeSpan timeout, IMessageWriter messageWriter)
    {
      // The client runs everything on the synchronous scheduler, activated for the given lifetime
      // before any Rd object is created.
      SynchronousScheduler.Instance.SetActive(lifetime);

      var serializers = new ReflectionSerializersFacade();
      var rdSerializers = new Serializers(lifetime, null, serializers.Registrar);
      var identities = new Identities(IdKind.Client);

      var scheduler = SynchronousScheduler.Instance;
      var wire = new SocketWire.Client(lifetime, scheduler, endpoint);
      var protocol = new Protocol(ProtocolName, rdSerializers, identities, scheduler, wire, lifetime);

      var dotCoverInstance = serializers.ActivateProxy<IDotCoverInstance>(lifetime, protocol);
      // Only an RdExtBase proxy exposes connection state to wait on; any other proxy is returned
      // without waiting.
      var ext = dotCoverInstance as RdExtBase;
      if (ext == null)
        return dotCoverInstance;

      // Waits while the proxy is not yet connected. ReturnFalse makes an expired timeout return
      // false instead of throwing.
      var connected = JetDispatcher.RunOrSleep(() => !ext.Connected.Value, timeout, OnWaitTimeout.ReturnFalse);

      if (!connected)
      {
        // For a 30 second timeout this reads "...within timeout: 30 sec".
        messageWriter.WriteStatusMessage(Status.Error, $"Failed to connect to dotCover instance within timeout: {timeout.TotalSeconds} sec");
        // ExceptionsHandler maps TimeoutException to the Timeout exit code.
        throw new TimeoutException();
      }

      return dotCoverInstance;
    }

    /// <summary>
    /// Passes a null endpoint, so the server wire chooses the port and the chosen port is returned.
    /// </summary>
    public static void RunServer(
      Lifetime lifetime, IDotCoverInstanceImpl instanceImpl, IScheduler scheduler, out int port)
    {
      RunServerImpl(lifetime, instanceImpl, null, scheduler, out port);
    }

    /// <summary>
    /// Listens on the given endpoint, so the port is already known and is discarded.
    /// </summary>
    public static void RunServer(
      Lifetime lifetime, IDotCoverInstanceImpl instanceImpl, IPEndPoint endpoint, IScheduler scheduler)
    {
      RunServerImpl(lifetime, instanceImpl, endpoint, scheduler, out int _);
    }

    private static void RunServerImpl(
      Lifetime lifetime, IDotCoverInstanceImpl instanceImpl, [CanBeNull] IPEndPoint endpoint, IScheduler scheduler, out int wirePort)
    {
      var serializers = new ReflectionSerializersFacade();
      var rdSerializers = new Serializers(lifetime, null, serializers.Registrar);
      var identities = new Identities(IdKind.Server);

      var wire = new SocketWire.Server(lifetime, scheduler, endpoint);
      var protocol = new Protocol(ProtocolName, rdSerializers, identities, scheduler, wire, lifetime);

      // The implementation is bound on the scheduler's thread, and InvokeSync blocks until binding
      // finishes.
      scheduler.InvokeSync(() => serializers.InitBind<IDotCoverInstanceImpl>(instanceImpl, lifetime, protocol));

      // Read after the server wire is created so that it reflects the port actually in use.
      wirePort = wire.Port;
    }
  }
}
