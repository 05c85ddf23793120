/*
 * Starts a child process with redirected standard output and echoes each output line through the
 * message writer. It then blocks until a line containing the stop message appears or the process
 * exits, whichever happens first. The output and exit handlers can run on other threads, so they
 * share a finished flag under one lock, and only the first outcome signals the wait event.
 * ExitCode is recorded only when the process exits before the stop message is seen; otherwise it
 * stays null. The handler subscriptions, the output reading and the process are registered with a
 * transient lifetime that ends when StartProcess leaves its using block, whether it returns or
 * throws.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Instance
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using Backend.Parameters;
    using JetBrains.Annotations;
    using JetBrains.Common.Util;

    internal class CoverageInstanceProcessLauncher
    {
        private readonly Process myProcess;
        private readonly string myStopMessage;
        /// <summary>
        /// Set once by whichever handler wins. After that, both handlers return at once, so later
        /// output is no longer echoed.
        /// </summary>
        private bool myFinished;
        private readonly Action<string> myMessageWriter;
        /// <summary>
        /// A manual-reset event stays signaled after Set, so WaitOne still returns if the handler
        /// fires before the wait begins.
        /// </summary>
        private readonly ManualResetEvent myEvent = new ManualResetEvent(false);
        private readonly object myLock = new object();

        public CoverageInstanceProcessLauncher([NotNull] Process process, [NotNull] string stopMessage, [NotNull] Action<string> messageWriter)
        {
            myProcess = process ?? throw new ArgumentNullException(nameof(process));
            myStopMessage = stopMessage ?? throw new ArgumentNullException(nameof(stopMessage));
            myMessageWriter = messageWriter ?? throw new ArgumentNullException(nameof(messageWriter));
        }

        public int? ExitCode { get; private set; }

        private void OnOutput(object sender, DataReceivedEventArgs e)
        {
            lock (myLock)
            {
                if (myFinished)
                    return;

                var data = e.Data;
                // Empty lines are not echoed or matched. So is the null that the Process class
                // sends when the output stream closes.
                if (string.IsNullOrEmpty(data))
                    return;

                myMessageWriter($"  {data}");

                // A substring match, so the stop message may appear anywhere inside a longer
                // output line.
                if (data.Contains(myStopMessage))
                {
                    myEvent.Set();
                    myFinished = true;
                }
            }
        }

        private void OnExited(object sender, EventArgs e)
        {
            lock (myLock)
            {
                if (myFinished)
                    return;

                myFinished = true;
                myEvent.Set();
                // Reached only when the process exits before the stop message is seen.
                ExitCode = myProcess.ExitCode;
            }
        }

        public void StartProcess(TimeSpan timeout)
        {
            // Output redirection requires UseShellExecute to be false, and both must be set before
            // Start.
            myProcess.StartInfo.RedirectStandardOutput = true;
            myProcess.StartInfo.UseShellExecute = false;
            myProcess.StartInfo.CreateNoWindow = true;

            using (var lifetime = new TransientLifetime())
            {
                lifetime.Instance.AddDispose(myProcess);
                lifetime.Instance.AddBracket(() => myProcess.Exited += this.OnExited, () => myProcess.Exited -= this.OnExited);
                lifetime.Instance.AddBracket(() => myProcess.OutputDataReceived += this.OnOutput, () => myProcess.OutputDataReceived -= this.OnOutput);

                // Without this, the Process class never raises Exited, and only the stop message
                // or the timeout would end the wait.
                myProcess.EnableRaisingEvents = true;
                myProcess.Start();
                // BeginOutputReadLine is only allowed after Start, so this bracket is registered
                // after the process is launched.
                lifetime.Instance.AddBracket(() => myProcess.BeginOutputReadLine(), () => myProcess.CancelOutputRead());

                // On timeout this throws, but the using block still unsubscribes the handlers and
                // cancels the output read.
                if (!myEvent.WaitOne(timeout))
                    throw new CommandExecutionException("Coverage instance started, but initialization is not yet complete");
            }
        }
    }
}
