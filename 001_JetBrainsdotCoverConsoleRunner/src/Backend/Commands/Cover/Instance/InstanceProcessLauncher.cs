/*
 * Starts the coverage instance process with no window and relays its standard output to the
 * message writer. It blocks until the instance reports it is ready, the process exits or the
 * timeout passes. The waiting caller and the two event handlers, which run on process threads,
 * share myFinished under myLock. Whichever settles first wins, and the others then do nothing.
 * Readiness and exit both release the wait through a manual-reset event; on timeout the process
 * tree is killed and an exception is thrown.
 */
using System;
using System.Diagnostics;
using System.Threading;
using JetBrains.Common.Util;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Instance
{
  internal class InstanceProcessLauncher
  {
    private readonly string myExecutable;
    private readonly string myArguments;
    private readonly string myWorkingDirectory;
    private readonly IMessageWriter myMessageWriter;

    private readonly ManualResetEvent myInstanceStartedEvent = new ManualResetEvent(false);
    private readonly object myLock = new object();

    private Process myProcess;
    private bool myFinished;

    public InstanceProcessLauncher(string executable, string arguments, string workingDirectory, IMessageWriter messageWriter)
    {
      myExecutable = executable;
      myArguments = arguments;
      myWorkingDirectory = workingDirectory;
      myMessageWriter = messageWriter;
    }

    public int? ExitCode { get; private set; }

    public void StartAndWaitUntilStarted(TimeSpan timeout)
    {
      myProcess = new Process
        {
          StartInfo = new ProcessStartInfo(myExecutable)
            {
              Arguments = myArguments,
              WorkingDirectory = myWorkingDirectory,
              RedirectStandardOutput = true,
              UseShellExecute = false,
              CreateNoWindow = true
            }
        };

      using (var transientLifetime = new TransientLifetime("StartAndWaitUntilStarted"))
      {
        // The process and both event subscriptions are tied to this lifetime. The handlers are
        // removed and output reading is cancelled when the lifetime ends at the end of this
        // method, whether it returns or throws.
        transientLifetime.Instance.OnTermination(myProcess);

        transientLifetime.Instance.Bracket(
          () => myProcess.Exited += OnProcessExited, () => myProcess.Exited -= OnProcessExited);
        transientLifetime.Instance.Bracket(
          () => myProcess.OutputDataReceived += OnProcessOutput,
          () => myProcess.OutputDataReceived -= OnProcessOutput);
        // Without this, the Exited event is never raised, and an instance that dies early would
        // only be noticed at the timeout.
        myProcess.EnableRaisingEvents = true;

        try
        {
          myProcess.Start();
        }
        catch (Exception exception)
        {
          myMessageWriter.WriteInternalException(exception);
          throw new CommandExecutionException("Failed to start coverage instance", exception);
        }

        myMessageWriter.WriteDirectMessage(string.Empty);

        // Asynchronous output reading can only begin after Start, on a process whose output is
        // redirected.
        transientLifetime.Instance.Bracket(
          () => myProcess.BeginOutputReadLine(),
          () => myProcess.CancelOutputRead());

        if (myInstanceStartedEvent.WaitOne(timeout))
        {
          return;
        }

        // If a handler set myFinished between the timed-out wait and this lock, the instance has
        // already become ready or exited, so it is not killed and no error is thrown.
        lock (myLock)
        {
          if (myFinished)
            return;

          myFinished = true;
        }

        try
        {
          ProcessUtil.KillTree(myProcess);
        }
        catch (Exception exception)
        {
          myMessageWriter.WriteInternalException(exception);
        }

        throw new CommandExecutionException(
          $"Failed to start coverage instance within a timeout: {timeout.TotalSeconds} sec");
      }
    }

    private void OnProcessOutput(object sender, DataReceivedEventArgs e)
    {
      lock (myLock)
      {
        if (myFinished)
          return;

        var output = e.Data;
        if (string.IsNullOrEmpty(output))
          return;

        myMessageWriter.WriteInternalMessage("Instance output: " + output);
        myMessageWriter.WriteDirectMessage("  " + output);

        // The instance side writes this text when it is ready: the ready signal.
        if (!output.Contains(InstanceConstants.InstanceStartedMessagePrefix))
          return;

        myFinished = true;
      }

      myInstanceStartedEvent.Set();
    }

    private void OnProcessExited(object sender, EventArgs e)
    {
      lock (myLock)
      {
        if (myFinished)
          return;

        myFinished = true;
        // ExitCode is set only here, so it stays null when the instance reported readiness before
        // exiting.
        ExitCode = myProcess.ExitCode;
      }

      myInstanceStartedEvent.Set();
    }
  }
}
