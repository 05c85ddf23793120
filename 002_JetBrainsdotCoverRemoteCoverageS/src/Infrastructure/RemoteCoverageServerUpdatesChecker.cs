/*
 * Runs an update check once immediately and then every eight hours for as long as the given
 * lifetime lives, unless the NoCheckForUpdates key is on the command line. Results go to the
 * console updates handler.
 */
using System;
using JetBrains.Application.Hosting;
using JetBrains.Application.Threading;
using JetBrains.Common.Util.Updates;
using JetBrains.DataFlow;
using JetBrains.dotCover.Shared.LightContainer;

namespace JetBrains.dotCover.RemoteCoverageServer.Infrastructure
{
  internal static class RemoteCoverageServerUpdatesChecker
  {
    public const string NoCheckForUpdatesParameter = "NoCheckForUpdates";

    public static void StartChecking(Lifetime lifetime, ILightContainer shellContainer)
    {
      var commandLine = shellContainer.GetComponent<IHostCommandLine>();
      if (commandLine.IsKeyDefined(NoCheckForUpdatesParameter))
        return;
      var threading = shellContainer.GetComponent<IThreading>();
      // The first check runs synchronously on the caller's thread before the recurring one is
      // queued.
      PerformCheck();
      threading.QueueRecurring(lifetime, "CheckForUpdates", TimeSpan.FromHours(8), PerformCheck);
    }

    private static void PerformCheck()
    {
      InstantUpdatesTracker.CheckForUpdates(ProductDetails.DotCoverRemoteCoverageServer, ConsoleUpdatesHandler.Instance);
    }
  }
}
