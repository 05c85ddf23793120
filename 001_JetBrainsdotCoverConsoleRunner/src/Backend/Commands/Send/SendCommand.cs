/*
 * Sends one control command to a running dotCover instance, found by its ID, over a loopback
 * connection to the port mapped to that ID. Execute connects, and for the snapshot command first
 * takes a handle to the instance's process. It then sends the command, writes the warnings and
 * errors from the response, and for the snapshot command waits for that process to exit. One
 * timeout budget, measured by one stopwatch, covers all of these steps, and each stage gets only
 * what is left of it.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using JetBrains.Annotations;
using JetBrains.dotCover.Cli;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Instance;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.Shared.Utils;
using JetBrains.Threading;
using JetBrains.Util.Collections;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Send
{
  internal class SendCommand : IConsoleCommand
  {
    /// <summary>
    /// Used when no Timeout parameter is given. The whole send, from connecting to process exit,
    /// must fit within it.
    /// </summary>
    private static readonly TimeSpan ourDefaultTimeout = 10.Seconds();

    /// <summary>
    /// Values accepted by the Command parameter. Each one maps to exactly one instance call in
    /// Execute.
    /// </summary>
    private enum Command
    {
      Cover,
      Pause,
      GetSnapshotAndKillChildren
    }

    private readonly CommandExecutionContext myContext;
    private readonly IParameter<TimeSpan> myTimeout;
    private readonly IParameter<Command> myCommand;
    private readonly IParameter<string> myInstance;

    public SendCommand([NotNull] CommandExecutionContext context, [NotNull] IParametersBag bag)
    {
      myContext = context;
      myTimeout = new TimeoutParameter(bag, "Timeout");
      myCommand = new SingleValueEnumParameter<Command>(bag, "Command");
      myInstance = new InstanceIdParameter(bag, InstanceConstants.InstanceParameterName);

      // Command and instance ID are required and checked here, so a missing one fails before any
      // connection is attempted. Timeout is optional.
      myCommand.ValidateHasValue();
      myInstance.ValidateHasValue();
    }

    public void Execute()
    {
      // An ID with no mapped port ends the command before any connection is tried.
      if (!InstanceIdToPortMapper.TryGetInstancePort(myInstance.Value, out var port))
        throw new CommandExecutionException($"dotCover instance with ID '{myInstance.Value}' not found");

      myContext.MessageWriter.WriteInternalMessage(string.Format("Found instance with ID '{0}' listening on port {1}",
        myInstance.Value, port));

      var timeout = myTimeout.GetValueSafe(ourDefaultTimeout);
      // Started before connecting, so the connection time counts against the same budget as the
      // later stages.
      var overallExecutionTimeoutStopwatch = new Stopwatch();
      overallExecutionTimeoutStopwatch.Start();

      var serverEndPoint = new IPEndPoint(IPAddress.Loopback, port);
      var dotCoverInstance = InstanceServiceRdProtocolBootstrapper.RunClient(myContext.ConsoleRunnerLifetime,
        serverEndPoint, timeout, myContext.MessageWriter);

      // Budget left after the connection. For example, with a 10 s timeout and 3 s spent
      // connecting, the next stage gets about 7 s.
      var remainingTimeout = timeout.SubtractElapsedTime(overallExecutionTimeoutStopwatch);

      var toBeKilledProcess = default(Process);
      // The process handle is taken before the command is sent, because once the instance hands
      // over its snapshot it exits and its PID could no longer be looked up. The handle is released
      // when the console runner's lifetime ends.
      if (myCommand.Value == Command.GetSnapshotAndKillChildren)
      {
        var getProcessIdTask = dotCoverInstance.GetProcessId();
        WaitForServerTask(getProcessIdTask, remainingTimeout, "get dotCover instance PID");
        toBeKilledProcess = Process.GetProcessById(getProcessIdTask.Result);
        myContext.ConsoleRunnerLifetime.OnTermination(toBeKilledProcess);
      }

      remainingTimeout = timeout.SubtractElapsedTime(overallExecutionTimeoutStopwatch);

      // Only the snapshot command passes the remaining budget to the instance itself. Cover and
      // Pause are limited only by the wait that follows.
      var instanceResponseTask = myCommand.Value switch
      {
        Command.Cover => dotCoverInstance.Cover(),
        Command.Pause => dotCoverInstance.Pause(),
        Command.GetSnapshotAndKillChildren => dotCoverInstance.GetSnapshotAndKillChildren(remainingTimeout),
        _ => throw new CommandExecutionException($"Unsupported command: {myCommand.Value}")
      };

      // The result is read only after the wait succeeds. A timeout or a faulted task throws before
      // this point.
      WaitForServerTask(instanceResponseTask, remainingTimeout, "get dotCover instance response");
      ProcessInstanceResponse(instanceResponseTask.Result, remainingTimeout);

      remainingTimeout = timeout.SubtractElapsedTime(overallExecutionTimeoutStopwatch);
      // Only the snapshot command waits for the instance process to exit; Cover and Pause leave it
      // running.
      // HasExited is polled: Mono's WaitForExit gives false at once for a process not its own child.
      if (toBeKilledProcess != null && !JetDispatcher.RunOrSleep(() => !toBeKilledProcess.HasExited, remainingTimeout, OnWaitTimeout.ReturnFalse))
      {
        myContext.MessageWriter.WriteStatusMessage(Status.Error, 
          $"dotCover instance process failed to exit within timeout: {remainingTimeout.TotalSeconds} sec");
        throw new TimeoutException();
      }

      // An error in the response sets ExitCode to ExecutionProblems without throwing, so the
      // success message is skipped in that case.
      if (myContext.ExitCode == ExitCodes.Ok)
        myContext.MessageWriter.WriteStatusMessage(Status.Normal, "Send command successfully completed");
    }

    /// <summary>
    /// Returns once the task finishes within the timeout; otherwise it writes an error and throws
    /// TimeoutException. A faulted task is rethrown as its underlying exception instead of a
    /// wrapper: the inner exception of an InvalidOperationException, or the base exception of an
    /// AggregateException.
    /// </summary>
    private void WaitForServerTask([NotNull] Task task, TimeSpan timeout, [NotNull] string taskDescription)
    {
      try
      {
        try
        {
          // With ReturnFalse, a timeout returns false instead of throwing, and control falls
          // through to the error below.
          if (JetDispatcher.RunOrSleep(task, timeout, OnWaitTimeout.ReturnFalse))
            return;
        }
        catch (InvalidOperationException ex) when (ex.InnerException != null)
        {
          throw ex.InnerException;
        }
      }
      catch (AggregateException ex)
      {
        throw ex.GetBaseException();
      }

      myContext.MessageWriter.WriteStatusMessage(Status.Error,
        $"Failed to {taskDescription} within timeout: {timeout.TotalSeconds} sec");
      throw new TimeoutException();
    }

    /// <summary>
    /// A timeout reported by the instance is fatal, and its warnings and errors are then not
    /// written. Otherwise every warning and error is written, and any error marks the run as failed
    /// without stopping Execute.
    /// </summary>
    private void ProcessInstanceResponse(DotCoverInstanceResponse response, TimeSpan commandExecutionTimeout)
    {
      if (response.TimeoutExceeded)
      {
        myContext.MessageWriter.WriteStatusMessage(Status.Error,
          $"dotCover instance failed to execute command within timeout: {commandExecutionTimeout.TotalSeconds} sec");
        throw new TimeoutException();
      }

      foreach (var warning in response.Warnings)
        myContext.MessageWriter.WriteStatusMessage(Status.Warning, warning);

      foreach (var error in response.Errors)
        myContext.MessageWriter.WriteStatusMessage(Status.Error, error);

      if (response.Errors.Count > 0)
        myContext.ExitCode = ExitCodes.ExecutionProblems;
    }
  }
}
