/*
 * Links test-platform in-process data collectors to the profiler's remote API, so that commands
 * from the collectors decide when profiler cores start, switch group and save snapshots. The
 * constructor opens a loopback TCP listener on a free port and a remote profile endpoint, and both
 * close when a nested lifetime ends. A background accept thread starts one reader thread per
 * collector connection. Each reader parses line-delimited JSON commands and forwards them to
 * RemoteProfileController, which tracks cores by process id. The profiler callbacks and the reader
 * threads share the core map and the set of open collector sessions under one lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using JetBrains.DataFlow;
using JetBrains.Diagnostics;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Windows.RemoteApi;
using JetBrains.ProfilingInstance;
using JetBrains.Util;
using Newtonsoft.Json.Linq;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal class TcpInProcDataCollectorService
  {
    /// <summary>
    /// Sent to collectors as the CollectPerTest parameter; it also decides whether cores are
    /// started in a named group.
    /// </summary>
    private readonly bool myCollectPerTestInfo;
    private readonly int myTcpPort;
    private readonly IMessageWriter myMessageWriter;
    private readonly RemoteProfileController myRemoteProfileController;

    public TcpInProcDataCollectorService(Lifetime lifetime, bool collectPerTestInfo, IMessageWriter messageWriter)
    {
      myCollectPerTestInfo = collectPerTestInfo;
      myMessageWriter = messageWriter;

      // The listener and the remote profile hang off a nested lifetime, so a failure here can tear
      // down what was already set up without ending the caller's lifetime.
      var nestedLifetimeDefinition = lifetime.CreateNested();
      var nestedLifetime = nestedLifetimeDefinition.Lifetime;
      // Port 0 lets the OS pick a free loopback port; the real port is read back after Start and
      // reaches collectors through DataCollectorParameters.
      var tcpListener = new TcpListener(IPAddress.Loopback, 0);
      try
      {
        tcpListener.Start();
        myTcpPort = ((IPEndPoint) tcpListener.LocalEndpoint).Port;
        myMessageWriter.WriteInternalMessage("Start listening for InProcDataCollector messages on port {0}", myTcpPort);

        // Stopping the listener ends the blocking AcceptTcpClient with a SocketException; the
        // accept loop stops quietly on the Interrupted code and logs any other code.
        nestedLifetime.OnTermination(() =>
        {
          if (!PlatformUtil.IsRunningUnderWindows)
            tcpListener.Server.Close(100);

          tcpListener.Stop();
          myMessageWriter.WriteInternalMessage("Stop listening for InProcDataCollector messages");
        });

        myRemoteProfileController = new RemoteProfileController(nestedLifetime, myCollectPerTestInfo, myMessageWriter);

        StartBackgroundThread(() => WaitForDataCollectorConnectionsRoutine(tcpListener));
      }
      catch
      {
        // Runs the termination actions registered so far, such as stopping the listener, and then
        // rethrows the original exception.
        nestedLifetimeDefinition.Terminate();
        throw;
      }
    }

    public string RemoteApiEndpoint => myRemoteProfileController.EndPoint;

    public IReadOnlyDictionary<string, string> DataCollectorParameters
      => new Dictionary<string, string>
      {
        {"Hostname", IPAddress.Loopback.ToString()},
        {"Port", myTcpPort.ToString()},
        {"CollectPerTest", myCollectPerTestInfo.ToString()}
      };

    /// <summary>
    /// Runs on its own background thread until the listener stops; each client gets a dedicated
    /// reader thread, so several collector processes can talk at once.
    /// </summary>
    private void WaitForDataCollectorConnectionsRoutine(TcpListener tcpListener)
    {
      try
      {
        var tcpListenerStopped = false;
        while (!tcpListenerStopped)
          try
          {
            var client = tcpListener.AcceptTcpClient();
            myMessageWriter.WriteInternalMessage("InProcDataCollector connected: {0}", client.Client.RemoteEndPoint);

            StartBackgroundThread(() => ListenDataCollectorMessagesRoutine(client));
          }
          catch (SocketException exception)
          {
            // Any socket error other than Interrupted leaves the loop through the outer catch,
            // which logs it, and accepting stops.
            if (exception.SocketErrorCode != SocketError.Interrupted)
              throw;

            tcpListenerStopped = true;
          }
      }
      catch (Exception exception)
      {
        myMessageWriter.WriteInternalException(exception);
      }
    }

    /// <summary>
    /// Each request is one JSON line with processId, args (Base64 UTF-8 text when not blank) and a
    /// command matched case-insensitively, e.g.
    /// {"processId":1234,"command":"test_start","args":"..."}; each request that carries a command
    /// is answered with the line ok.
    /// </summary>
    private void ListenDataCollectorMessagesRoutine(TcpClient tcpClient)
    {
      try
      {
        var reader = new StreamReader(tcpClient.GetStream());
        // AutoFlush puts each ok reply on the socket right after WriteLine instead of leaving it
        // buffered.
        var writer = new StreamWriter(tcpClient.GetStream()) {AutoFlush = true};
        try
        {
          var dataCollectorSessionEnded = false;
          // Only a handler returning true ends the loop, and only session_end returns true. A
          // closed stream or a line that fails to parse or decode throws instead; the finally
          // block then closes the connection and the outer catch logs the error.
          while (!dataCollectorSessionEnded)
          {
            var request = JObject.Parse(reader.ReadLine());
            var processId = request["processId"].Value<uint>();
            var args = request["args"].Value<string>();

            if (!string.IsNullOrWhiteSpace(args))
              args = ConvertFromBase64(args);

            JToken commandToken;
            // A request with no command field is neither handled nor answered; the loop reads the
            // next line.
            if (request.TryGetValue("command", StringComparison.InvariantCultureIgnoreCase, out commandToken))
            {
              myMessageWriter.WriteInternalMessage("InProcDataCollector: pid={0}, command={1}, args={2}", processId,
                commandToken, args);

              switch (commandToken.ToString().ToLower())
              {
                case "session_start":
                  dataCollectorSessionEnded = myRemoteProfileController.OnDataCollectorSessionStartCommand(processId);
                  break;

                case "test_start":
                  dataCollectorSessionEnded = myRemoteProfileController.OnDataCollectorTestStartCommand(processId, args);
                  break;

                case "test_end":
                  dataCollectorSessionEnded = myRemoteProfileController.OnDataCollectorTestEndCommand(processId);
                  break;

                case "session_end":
                  dataCollectorSessionEnded = myRemoteProfileController.OnDataCollectorSessionEndCommand(processId);
                  break;

                default:
                  // Unknown commands keep the connection open and are still acknowledged.
                  dataCollectorSessionEnded = false;
                  break;
              }

              // Written only after the controller call returns, so a session_end is acknowledged
              // after its snapshots were requested.
              writer.WriteLine("ok");
              myMessageWriter.WriteInternalMessage("InProcDataCollector: response sent, pid={0}", processId);
            }
          }
        }
        finally
        {
          writer.Close();
          reader.Close();
          tcpClient.Close();
        }
      }
      catch (Exception exception)
      {
        myMessageWriter.WriteInternalException(exception);
      }
    }

    /// <summary>
    /// Background threads do not keep the process alive after the foreground threads finish.
    /// </summary>
    private static void StartBackgroundThread(ThreadStart start)
      => new Thread(start) {IsBackground = true}.Start();

    /// <summary>
    /// Invalid Base64 throws FormatException, which ends that connection through the reader's
    /// catch.
    /// </summary>
    private static string ConvertFromBase64(string text)
      => Encoding.UTF8.GetString(Convert.FromBase64String(text));

    /// <summary>
    /// Receives profiler callbacks and collector commands on different threads, and myAccess guards
    /// both collections. A core enters the map when it reports Profiling or Paused. It leaves the
    /// map when it stops or when its collector's session ends.
    /// </summary>
    private class RemoteProfileController : IRemoteProfileCallbacks
    {
      private const string DefaultGroup = "Auxiliary";
      private readonly bool myCollectPerTest;
      private readonly IMessageWriter myMessageWriter;
      private readonly IRemoteProfile myRemoteProfile;
      private readonly IDictionary<uint, IMeasureCoreRemoteProfile> myCoresByProcessId;
      /// <summary>
      /// Process ids of collectors with an open session; while this set is non-empty, newly
      /// accepted cores and paused cores are started at once.
      /// </summary>
      private readonly ISet<uint> myActiveDataCollectorProcessIds;

      private readonly object myAccess = new object();

      public RemoteProfileController(Lifetime lifetime, bool collectPerTest, IMessageWriter messageWriter)
      {
        myCollectPerTest = collectPerTest;
        myMessageWriter = messageWriter;
        myCoresByProcessId = new Dictionary<uint, IMeasureCoreRemoteProfile>();
        myActiveDataCollectorProcessIds = new HashSet<uint>();

        // Event-driven mode with this object as callback receiver, so Accept, StateChanged and
        // Alert are called by the remote profile.
        myRemoteProfile = RemoteProfileFactory.Create(RemoteProfileMode.EventDriven, this);

        myMessageWriter.WriteInternalMessage("Start listening for remote profile callbacks on {0}", myRemoteProfile.EndPoint);

        lifetime.OnTermination(() =>
        {
          myRemoteProfile.Close();
          myMessageWriter.WriteInternalMessage("Stop listening for remote profile callbacks");
        });
      }

      public string EndPoint => myRemoteProfile.EndPoint.ToString();

      /// <summary>
      /// Only the first collector to open a session starts the cores already in the map. Later
      /// sessions rely on Accept and StateChanged to start cores as they appear. Returning false
      /// keeps the connection open.
      /// </summary>
      public bool OnDataCollectorSessionStartCommand(uint processId)
      {
        lock (myAccess)
        {
          if (myActiveDataCollectorProcessIds.Count == 0)
            TryStartProfilingInAllCores(GetDefaultGroup());

          myActiveDataCollectorProcessIds.Add(processId);
        }

        return false;

      }

      /// <summary>
      /// Restarts the process's core in a group named after the test id; a process with no known
      /// core is ignored.
      /// </summary>
      public bool OnDataCollectorTestStartCommand(uint processId, string testId)
      {
        lock (myAccess)
        {
          IMeasureCoreRemoteProfile core;
          if (myCoresByProcessId.TryGetValue(processId, out core))
            TryStartProfiling(core, testId);
        }

        return false;
      }

      /// <summary>
      /// Moves the core back to the default group used at session start, ending the test's own
      /// group.
      /// </summary>
      public bool OnDataCollectorTestEndCommand(uint processId)
      {
        lock (myAccess)
        {
          IMeasureCoreRemoteProfile core;
          if (myCoresByProcessId.TryGetValue(processId, out core))
            TryStartProfiling(core, GetDefaultGroup());
        }

        return false;
      }

      /// <summary>
      /// Returns true to end the connection loop. Example: with collectors 10 and 20 open, ending
      /// 10 saves only 10's snapshot; ending 20 then empties the set and saves every core left in
      /// the map. In both cases the core is dropped.
      /// </summary>
      public bool OnDataCollectorSessionEndCommand(uint processId)
      {
        lock (myAccess)
        {
          myActiveDataCollectorProcessIds.Remove(processId);

          if (myActiveDataCollectorProcessIds.Count == 0)
            TrySaveSnapshotsInAllCores();
          else
          {
            IMeasureCoreRemoteProfile core;
            if (myCoresByProcessId.TryGetValue(processId, out core))
              TrySaveSnapshot(core);
          }

          myCoresByProcessId.Remove(processId);
        }

        return true;
      }

      public bool Accept(IAcceptParameters parameters)
      {
        // Attempt to serve all processes in their initial state.
        // Core start may fail for the following reasons:
        // * Another core is profiling - it's OK, we don't account that case now
        // * DataCollector function call of a target profile is storing some internal state - it's OK, we start processing at next process' state changed.

        var acceptParameters = parameters as IMeasureAcceptParameters;
        if (acceptParameters == null)
        {
          myMessageWriter.WriteStatusMessage(Status.Error,
            "RemoteProfileController: unsupported accept-callback parameters type: {0}", parameters.GetType().Name);

          return false;
        }

        myMessageWriter.WriteInternalMessage("RemoteProfileCallback: accept\n" +
                                             $"  pid={parameters.ConnectionInfo.ProcessId}\n" +
                                             "  fileName=" + parameters.ConnectionInfo.FileName + "\n" +
                                             "  commandLine=" + parameters.ConnectionInfo.CommandLine + "\n" +
                                             $"  coreGuid={parameters.ConnectionInfo.CoreGuid}\n" +
                                             $"  isFirstProcess={parameters.ConnectionInfo.IsFirstProcess}\n" +
                                             $"  profileInfo={parameters.ConnectionInfo.ProfileInfo}\n" +
                                             $"  runtimeType={parameters.ConnectionInfo.Runtime.Type}\n" +
                                             $"  runtimeVersion={parameters.ConnectionInfo.Runtime.Version}\n" +
                                             "  environment=" + parameters.ConnectionInfo.EnvironmentVariables
                                               .Select(s => "[" + s + "]").Join(","));

        lock (myAccess)
        {
          // With no open session the core is accepted but not started; once StateChanged registers
          // it, session_start can start it.
          if (myActiveDataCollectorProcessIds.Count > 0)
            // Start profiling immediately with the specified group.
            // Note that this method asynchronously loads profiler core libraries and injects instrumentation stubs that takes some time.
            acceptParameters.SetStartImmediately(GetDefaultGroup());
        }

        return true;
      }

      /// <summary>
      /// The type check runs outside the lock because it touches no shared state.
      /// </summary>
      public void StateChanged(CoreRemoteProfileState state, ICoreRemoteProfile core)
      {
        var measureCoreRemoteProfile = core as IMeasureCoreRemoteProfile;
        if (measureCoreRemoteProfile == null)
        {
          myMessageWriter.WriteStatusMessage(Status.Error, "RemoteProfileController: unsupported core type: {0}",
            core.GetType().Name);

          return;
        }

        myMessageWriter.WriteInternalMessage("RemoteProfileCallback: stateChanged\n" +
                                             $"  pid={core.ConnectionInfo.ProcessId}\n" +
                                             $"  state={state}");

        lock (myAccess)
        {
          switch (state)
          {
            case CoreRemoteProfileState.Profiling: // A core has the Profiling state when we call SetStartImmediately() in advance in Accept().
              myCoresByProcessId[core.ConnectionInfo.ProcessId] = measureCoreRemoteProfile;
              break;

            case CoreRemoteProfileState.Paused:
              // A paused core is known too, so that session_start and the test commands can start it.
              // One that pauses during an open session is restarted in the default group so its
              // coverage keeps being collected.
              myCoresByProcessId[core.ConnectionInfo.ProcessId] = measureCoreRemoteProfile;
              if (myActiveDataCollectorProcessIds.Count > 0)
                TryStartProfiling(measureCoreRemoteProfile, GetDefaultGroup());

              break;

            case CoreRemoteProfileState.StoppedWithError:
            case CoreRemoteProfileState.StoppedWithSuccess:
              // Dropped so that later commands for its process find no core and do nothing.
              myCoresByProcessId.Remove(core.ConnectionInfo.ProcessId);
              break;

            default:
              myMessageWriter.WriteStatusMessage(Status.Error, "RemoteProfileController: unknown remote profile state: {0}", state);
              break;
          }
        }
      }

      /// <summary>
      /// Only logs; the HRESULT prints as eight hex digits, e.g. 42 as 0x0000002a.
      /// </summary>
      public void Alert(AlertArgs args, ICoreRemoteProfile core)
        => myMessageWriter.WriteInternalMessage("RemoteProfileCallback: alert\n" +
                                                $"  pid={core.ConnectionInfo.ProcessId}\n" +
                                                $"  alert=[{args.DateTime}] {args.Severity}: {args.Message} (HRESULT=0x{args.Hresult:x8})");

      // The loops run over a copy: a core that is started or stopped reports its new state, which
      // registers it again.
      private void TryStartProfilingInAllCores(string groupName = null)
      {
        foreach (var core in myCoresByProcessId.Values.ToArray())
          TryStartProfiling(core, groupName);
      }

      private void TrySaveSnapshotsInAllCores()
      {
        foreach (var core in myCoresByProcessId.Values.ToArray())
          TrySaveSnapshot(core);
      }

      private void TryStartProfiling(IMeasureCoreRemoteProfile core, string groupName = null)
      {
        TryExecuteCoreCommand(core, c => c.Start(groupName), "Start " + groupName);
      }

      private void TrySaveSnapshot(IMeasureCoreRemoteProfile core)
      {
        TryExecuteCoreCommand(core, c => c.Stop(MeasureStopMode.SaveSnapshot), "SaveSnapshot");
      }

      /// <summary>
      /// Catches and logs every exception, so one failing core neither aborts a loop over all cores
      /// nor escapes to a reader thread or profiler callback that holds the lock.
      /// </summary>
      private void TryExecuteCoreCommand(IMeasureCoreRemoteProfile core, Action<IMeasureCoreRemoteProfile> execute, string commandName)
      {
        myMessageWriter.WriteInternalMessage("RemoteProfileController: send '{0}' command, pid={1}", commandName, core.ConnectionInfo.ProcessId);

        try
        {
          execute(core);
          myMessageWriter.WriteInternalMessage("RemoteProfileController: '{0}' command processed, pid={1}", commandName, core.ConnectionInfo.ProcessId);
        }
        catch (InvalidOperationException exception)
        {
          // E.g. "The Core is currently profiling" or "The Core is not profiling".
          myMessageWriter.WriteInternalMessage("RemoteProfileController: '{0}' command rejected, pid={1}: {2}", commandName, core.ConnectionInfo.ProcessId, exception.Message);
        }
        catch (Exception exception) // IoException
        {
          myMessageWriter.WriteInternalException(exception);
        }
      }

      /// <summary>
      /// Per-test mode uses the Auxiliary group for every start outside a test; otherwise null is
      /// passed and Start gets no group name.
      /// </summary>
      private string GetDefaultGroup() => myCollectPerTest ? DefaultGroup : null;
    }
  }
}
