/*
 * Serves the remote instance commands as an Rd extension. Each command logs its arrival, forwards
 * start, pause or detach to the profiling instance, and returns the warnings and errors taken from
 * the status sink. A snapshot request then waits for Stop within the given timeout, and the
 * response flags a timeout instead of throwing. Other exceptions become error status messages, so
 * every command returns a completed task with a response.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.dotCover.Shared.Utils;
using JetBrains.ProfilingInstance;
using JetBrains.Rd.Base;
using JetBrains.Rd.Reflection;
using JetBrains.Threading;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Instance
{
  [RdExt]
  internal class InstanceService : RdExtReflectionBindableBase, IDotCoverInstanceImpl
  {
    private readonly IMeasureProfilingInstance myProfilingInstance;
    private readonly IStatusMessagesSink myStatusMessagesSink;
    private readonly IMessageWriter myMessageWriter;

    /// <summary>
    /// This is volatile so the polling in GetSnapshotAndKillChildren sees a Stop made from another
    /// thread.
    /// </summary>
    private volatile bool myStopped;

    public InstanceService(IMeasureProfilingInstance profilingInstance,
      IStatusMessagesSink statusMessagesSink, IMessageWriter messageWriter)
    {
      myProfilingInstance = profilingInstance;
      myStatusMessagesSink = statusMessagesSink;
      myMessageWriter = messageWriter;
    }

    #region IDotCoverInstance implementation

    public Task<DotCoverInstanceResponse> Cover()
    {
      myMessageWriter.WriteStatusMessage(Status.Normal, "'Cover' command received");
      return ExecuteInstanceCommand(() => { myProfilingInstance.ExecuteOrQueueCoreCommand(MeasureCoreCommand.Start); }
        );
    }

    public Task<DotCoverInstanceResponse> Pause()
    {
      myMessageWriter.WriteStatusMessage(Status.Normal, "'Pause' command received");
      return ExecuteInstanceCommand(() => { myProfilingInstance.ExecuteOrQueueCoreCommand(MeasureCoreCommand.Pause); }
        );
    }

    public Task<DotCoverInstanceResponse> GetSnapshotAndKillChildren(TimeSpan timeout)
    {
      myMessageWriter.WriteStatusMessage(Status.Normal,
        $"'GetSnapshotAndKillChildren' command received. Timeout={timeout.TotalSeconds} sec");
      return ExecuteInstanceCommand(
        () =>
          {
            // Timing starts before the core commands are issued, so the wait below gets only what
            // is left of the caller's timeout.
            var elapsedTime = new Stopwatch();
            elapsedTime.Start();

            myProfilingInstance.ExecuteOrQueueCoreCommand(MeasureCoreCommand.Pause);
            myProfilingInstance.ExecuteOrQueueCoreCommand(MeasureCoreCommand.DetachAllImmediately);

            // This waits on the !myStopped condition for the remaining time. A false result is
            // raised as TimeoutException, which ExecuteInstanceCommand turns into a timed-out
            // response rather than an error.
            if (!JetDispatcher.RunOrSleep(
              () => !myStopped, timeout.SubtractElapsedTime(elapsedTime), OnWaitTimeout.ThrowException))
            {
              throw new TimeoutException();
            }
          }
      );
    }

    public Task<int> GetProcessId()
    {
      return Task.FromResult(Process.GetCurrentProcess().Id);
    }

    #endregion

    public void Stop()
    {
      myStopped = true;
    }

    private Task<DotCoverInstanceResponse> ExecuteInstanceCommand(Action action)
    {
      var timeout = false;
      try
      {
        action();
      }
      catch (TimeoutException)
      {
        timeout = true;
      }
      catch (Exception exception)
      {
        myMessageWriter.WriteStatusMessage(Status.Error, exception.Message);
      }

      // Warnings and errors are read from the sink even when the action succeeded, so the caller
      // also sees problems logged while the command ran.
      return Task.FromResult(
        new DotCoverInstanceResponse(
          myStatusMessagesSink.GetNewWarnings().ToList(),
          myStatusMessagesSink.GetNewErrors().ToList(),
          timeout));
    }
  }
}
