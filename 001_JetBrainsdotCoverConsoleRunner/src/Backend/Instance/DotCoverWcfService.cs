/*
 * Hosts a named-pipe WCF service through which other processes control a running coverage
 * instance, and also connects to such services as a client. The host opens and closes with the
 * given lifetime, and the end of that lifetime also sets the finished event. Commands first wait
 * for Start, which stores the profiling instance and begins collecting error and warning status
 * messages. Each response carries those lists together with a timeout flag. Connect polls an
 * endpoint until it answers, and CheckIsFree uses a zero-timeout Connect to tell whether an
 * instance id is already taken.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using JetBrains.Common.UnitTesting.ControlKindProviders.RemoteApi.Measure;
using JetBrains.DataFlow;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands;
using JetBrains.Common.Util;
using JetBrains.ProfilingInstance;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Instance
{
  [ServiceKnownType(typeof(DotCoverWcfServiceResponse))]
  [ServiceBehavior(IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.Single, UseSynchronizationContext = false)]
  internal class DotCoverWcfService : IDotCoverWcfInterface
  {
    private const string EndpointBase = "net.pipe://localhost/dotCover/Instance/";
    /// <summary>
    /// Errors and warnings build up for the life of the service and go into every response; all
    /// access goes through myLock.
    /// </summary>
    private readonly List<string> myErrors = [];
    private readonly object myLock = new();
    private readonly IMeasureRemoteController myRemoteApiController;
    /// <summary>
    /// Set by Start; each command waits on it before acting.
    /// </summary>
    private readonly ManualResetEvent myStarted = new(false);
    /// <summary>
    /// Set when the lifetime ends; GetSnapshotAndKillChildren waits on it.
    /// </summary>
    private readonly ManualResetEvent myFinished = new(false);
    private readonly List<string> myWarnings = [];
    private IMeasureProfilingInstance myProfilingInstance;

    private readonly Lifetime myLifetime;
    private readonly IMessageWriter myMessageWriter;

    public DotCoverWcfService(Lifetime lifetime, string instanceId, IMessageWriter messageWriter, IMeasureRemoteController remoteApiController)
    {
      myLifetime = lifetime;
      myMessageWriter = messageWriter;
      myRemoteApiController = remoteApiController;

      var host = new ServiceHost(this);

      // The 100 ms close timeout bounds how long closing the host may take when the lifetime ends.
      var binding = new NetNamedPipeBinding { CloseTimeout = TimeSpan.FromMilliseconds(100) };
      host.AddServiceEndpoint(typeof(IDotCoverWcfInterface), binding, MakeAddress(instanceId));

      // Opens the host now and closes it when the lifetime terminates.
      lifetime.AddBracket(
        () => host.Open(),
        () => host.Close());

      lifetime.AddAction(() => myFinished.Set());
    }

    public void Start(IMeasureProfilingInstance profilingInstance)
    {
      myProfilingInstance = profilingInstance;

      // Only Error and Warning messages are kept. The lock serialises these additions with the
      // commands that read the lists.
      myMessageWriter.AddStatusListener(myLifetime,
        (status, message) =>
          {
            if (status == Status.Normal)
              return;

            lock (myLock)
            {
              if (status == Status.Error)
                myErrors.Add(message);

              if (status == Status.Warning)
                myWarnings.Add(message);
            }
          });

      myStarted.Set();
    }

    public DotCoverWcfServiceResponse Cover(TimeSpan timeout)
    {
      return ExecuteSimpleCommand(timeout, () => myRemoteApiController.Measure());
    }

    private DotCoverWcfServiceResponse ExecuteSimpleCommand(TimeSpan timeout, Action action, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
    {
      myMessageWriter.WriteDirectMessage($"'{caller}' command received [{DateTime.Now}]");

      // The command still runs after a timeout; timedOut only marks the response.
      var timedOut = !myStarted.WaitOne(timeout);

      lock (myLock)
      {
        try
        {
          // An exception from the action becomes an error entry in the response instead of a WCF
          // fault.
          action();
        }
        catch (Exception e)
        {
          myErrors.Add(e.Message);
        }

        return new DotCoverWcfServiceResponse(myWarnings, myErrors, timedOut);
      }
    }

    public DotCoverWcfServiceResponse Pause(TimeSpan timeout)
    {
      return ExecuteSimpleCommand(timeout, () => myRemoteApiController.StopSaveSnapshot());
    }

    public DotCoverWcfServiceResponse GetSnapshotAndKillChildren(TimeSpan timeout)
    {
      // One stopwatch spans the whole sequence. The later waits receive timeout.TimeLeft(timer),
      // and the final flag compares the total elapsed time with the timeout.
      var timer = new Stopwatch();
      timer.Start();

      // The response is dropped here; any error from saving still lands in the shared lists
      // returned below.
      ExecuteSimpleCommand(timeout, () => myRemoteApiController.StopSaveSnapshot());

      // Before Start there is no profiling instance; the response then reports the timeout.
      myProfilingInstance?.KillAllCores();
      myProfilingInstance?.WaitForProfilingFinished(timeout.TimeLeft(timer));

      // Waits for the service lifetime to end, which sets myFinished.
      myFinished.WaitOne(timeout.TimeLeft(timer));

      lock (myLock)
      {
        return new DotCoverWcfServiceResponse(myWarnings, myErrors, timer.Elapsed > timeout);
      }
    }

    public int GetProcessId()
    {
      // Connect also calls this, only to check that the endpoint answers.
      return Process.GetCurrentProcess().Id;
    }

    private static string MakeAddress(string instanceId)
    {
      // Lower-casing makes ids differ only by letter case map to one address: 'Foo' and 'foo'
      // share a pipe.
      return EndpointBase + instanceId.ToLowerInvariant();
    }

    /// <summary>
    /// Returns true only when a zero-timeout Connect times out, that is, when no endpoint answered.
    /// A successful connect, or any other failure, counts as taken. The transient lifetime ends at
    /// once, which closes the factory.
    /// </summary>
    public static bool CheckIsFree(string instanceId)
    {
      try
      {
        
        using (var lifetimeDefinition = new TransientLifetime())
        {
          Connect(lifetimeDefinition, instanceId, TimeSpan.Zero);
        }

        return false;
      }
      catch (TimeoutException)
      {
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    public static IDotCoverWcfInterface Connect(Lifetime lifetime, string instanceId, TimeSpan timeout)
    {
      var timer = new Stopwatch();
      timer.Start();
      var channelFactory = new ChannelFactory<IDotCoverWcfInterface>(new NetNamedPipeBinding(), MakeAddress(instanceId));

      // EndpointNotFoundException means nothing is listening yet, so the loop retries every 100 ms
      // until the timeout passes. Any other error aborts the factory and is rethrown. With
      // TimeSpan.Zero, the first miss throws TimeoutException.
      while (true)
      {
        try
        {
          var channel = channelFactory.CreateChannel();

          // try to access it
          channel.GetProcessId();

          // On success the factory stays open, tied to the caller's lifetime; on failure it is
          // aborted.
          lifetime.AddAction(channelFactory.Close);
          return channel;
        }
        catch (EndpointNotFoundException)
        {
        }
        catch
        {
          channelFactory.Abort();
          throw;
        }

        if (timer.Elapsed >= timeout)
        {
          channelFactory.Abort();
          throw new TimeoutException();
        }

        Thread.Sleep(100);
      }
    }
  }
}
