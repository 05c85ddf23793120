/*
 * Supplies the back-off delays between attempts to start a workspace host, using values from the
 * server configuration. The first delay is the configured initial value. Each later delay doubles
 * the previous one, capped at the configured maximum.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Application;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend
{
  [ShellComponent]
  internal class WorkspaceHostStartAttemptsScheduler : IWorkspaceHostStartAttemptsScheduler
  {
    private readonly IServerConfigurationProvider myServerConfigurationProvider;

    public WorkspaceHostStartAttemptsScheduler([NotNull] IServerConfigurationProvider serverConfigurationProvider)
    {
      if (serverConfigurationProvider == null)
      {
        throw new ArgumentNullException("serverConfigurationProvider");
      }

      myServerConfigurationProvider = serverConfigurationProvider;
    }


    #region IWorkspaceHostStartAttemptsScheduler members

    public int GetTimeoutAfterFailedStart()
    {
      return myServerConfigurationProvider.InitialTimeoutAfterFailedWorkspaceHostStart;
    }


    public int GetTimeoutAfterFailedStart(int previousTimeout)
    {
      // With an initial 5000 and a maximum of 300000, the delays are 5000, 10000, 20000, 40000,
      // 80000, 160000, then 300000 from then on.
      return Math.Min(myServerConfigurationProvider.MaxTimeoutAfterFailedWorkspaceHostStart, previousTimeout * 2);
    }

    #endregion
  }
}
