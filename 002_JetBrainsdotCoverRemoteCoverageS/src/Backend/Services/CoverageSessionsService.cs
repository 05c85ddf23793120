/*
 * Tracks remote coverage sessions by session id, each paired with the WCF callback channel of the
 * client that prepared it and the workspace it reports into. PrepareCoverageSession must come
 * first: it creates a session through the launcher facade, routes the session's snapshot, error,
 * abort and finish events to that workspace's unit test session manager, and starts it with the
 * expected run ids. AddCoverageConfiguration then supplies one run per call, and
 * AbortCoverageSession ends a session early. Every read or write of the session table takes the
 * same lock, and an entry leaves the table when its session's lifetime ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.dotCover.Core.FilterManagement.Model.Interface;
using JetBrains.dotCover.Core.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.Core.RemoteCoverageServer.Api;
using JetBrains.dotCover.Core.RemoteCoverageServer.Api.Callbacks;
using JetBrains.dotCover.RemoteCoverageServer.Backend.UnitTesting;
using JetBrains.dotCover.Workspace.Infrastructure.Model.Interface;
using JetBrains.dotCover.Workspace.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.Workspace.SnapshotCore.Model.Interface;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.Util;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend.Services
{
  [ShellComponent]
  internal class CoverageSessionsService : ICoverageSessionsService, ITaskRunnerPacketsReceivingService
  {
    /// <summary>
    /// Per-session record stored in mySessions; it keeps the callback channel captured at
    /// preparation so later runs can still notify the client that prepared the session.
    /// </summary>
    private class CoverageSessionInfo
    {
      public ICoverageSession CoverageSession { get; private set; }

      public ICoverageSessionsServiceCallbackContract CallbackHandler { get; private set; }

      public WorkspaceId WorkspaceId { get; private set; }

      public CoverageSessionInfo(ICoverageSession coverageSession, ICoverageSessionsServiceCallbackContract callbackHandler, WorkspaceId workspaceId)
      {
        CoverageSession = coverageSession;
        CallbackHandler = callbackHandler;
        WorkspaceId = workspaceId;
      }
    }

    /// <summary>
    /// Guards mySessions, including from the client-unavailable and lifetime-end handlers, which
    /// run later on whatever thread raises them.
    /// </summary>
    private readonly object mySessionsAccess = new object();
    private readonly IDictionary<string, CoverageSessionInfo> mySessions = new Dictionary<string, CoverageSessionInfo>();

    private readonly ILauncherFacade myLauncherFacade;
    private readonly IWorkspaceHostsAccessor myWorkspaceHostsAccessor;
    private readonly IClientsAvailabilityTracker myClientsAvailabilityTracker;
    private readonly IConfigurationFactory myConfigurationFactory;
    private readonly IUnitTestServer myUnitTestServer;
    private readonly IPredefinedFiltersProvider myFiltersProvider;
    private readonly ILogger myLogger;
    private readonly ITaskRunnerPacketsBridge myTaskRunnerPacketsBridge;

    public CoverageSessionsService(
      [NotNull] Lifetime lifetime,
      [NotNull] ILauncherFacade launcherFacade,
      [NotNull] ITaskRunnerPacketsBridge taskRunnerPacketsBridge,
      [NotNull] IClientsAvailabilityTracker clientsAvailabilityTracker,
      [NotNull] IWorkspaceHostsAccessor workspaceHostsAccessor,
      [NotNull] IConfigurationFactory configurationFactory,
      [NotNull] IUnitTestServer unitTestServer,
      [NotNull] IPredefinedFiltersProvider filtersProvider,
      [NotNull] ILoggerProvider loggerProvider)
    {
      if (lifetime == null)
        throw new ArgumentNullException("lifetime");
      if (launcherFacade == null)
        throw new ArgumentNullException("launcherFacade");
      if (taskRunnerPacketsBridge == null)
        throw new ArgumentNullException("taskRunnerPacketsBridge");
      if (clientsAvailabilityTracker == null)
        throw new ArgumentNullException("clientsAvailabilityTracker");
      if (workspaceHostsAccessor == null)
        throw new ArgumentNullException("workspaceHostsAccessor");
      if (configurationFactory == null)
        throw new ArgumentNullException("configurationFactory");
      if (unitTestServer == null)
        throw new ArgumentNullException("unitTestServer");
      if (filtersProvider == null)
        throw new ArgumentNullException("filtersProvider");
      if (loggerProvider == null)
        throw new ArgumentNullException("loggerProvider");

      myLauncherFacade = launcherFacade;
      myTaskRunnerPacketsBridge = taskRunnerPacketsBridge;
      myClientsAvailabilityTracker = clientsAvailabilityTracker;
      myWorkspaceHostsAccessor = workspaceHostsAccessor;
      myConfigurationFactory = configurationFactory;
      myUnitTestServer = unitTestServer;
      myFiltersProvider = filtersProvider;
      myLogger = loggerProvider.GetLogger(GetType());
    }

    public void PrepareCoverageSession(string clientId, string sessionId, ICustomEnumerable<string> expectedRunIds, string workspaceIdString)
    {
      // OperationContext.Current only exists during the incoming WCF call, so the channel is read
      // here and captured by the handlers below instead of being looked up when they fire.
      var callbackService = OperationContext.Current.GetCallbackChannel<ICoverageSessionsServiceCallbackContract>();
      var workspaceId = new WorkspaceId(workspaceIdString);
      lock (mySessionsAccess)
      {
        // Only one live session per id: an entry stays until its session's lifetime ends, so
        // reusing an id before then fails.
        if (mySessions.ContainsKey(sessionId))
          throw new ApplicationException("Previous coverage session is not finished yet");

        var coverageSession = myLauncherFacade.PrepareCoverageSession(false);

        // Every subscription below is bound to coverageSession.Lifetime and detaches when the
        // session ends.
        myTaskRunnerPacketsBridge.RegisterTaskRunnerCallbackService(coverageSession.Lifetime, expectedRunIds, callbackService);
        // Notifications about other clients are ignored; only the client that prepared this
        // session aborts it by going unavailable.
        myClientsAvailabilityTracker.ClientIsUnavailable.Advise(coverageSession.Lifetime, unavailableClientId =>
          {
            if (unavailableClientId != clientId)
              return;
            lock (mySessionsAccess)
              coverageSession.Abort();
          });
        // Each received snapshot goes to the workspace's unit test session manager, along with
        // element info fetched back from the client over its callback channel for this session's
        // run ids.
        coverageSession.SnapshotReceived.Advise(coverageSession.Lifetime, indexFile => myWorkspaceHostsAccessor.ExecuteWithWorkspaceHost(workspaceId, host => host.GetService<IWorkspaceUnitTestSessionManager>().HandleSnapshotReceived(indexFile, false, callbackService.GetElementsInfo(sessionId, expectedRunIds))));
        coverageSession.ErrorReceived.Advise(coverageSession.Lifetime, message => myWorkspaceHostsAccessor.ExecuteWithWorkspaceHost(workspaceId, host => host.GetService<IWorkspaceUnitTestSessionManager>().HandleErrorReceived(message)));
        coverageSession.SessionAborted.Advise(coverageSession.Lifetime, () => myWorkspaceHostsAccessor.ExecuteWithWorkspaceHost(workspaceId, host => host.GetService<IWorkspaceUnitTestSessionManager>().HandleAnalysisAborted()));
        coverageSession.SessionFinished.Advise(coverageSession.Lifetime, () =>
          {
            myWorkspaceHostsAccessor.ExecuteWithWorkspaceHost(workspaceId, host => host.GetService<IWorkspaceUnitTestSessionManager>().HandleAnalysisFinished(NullProgressId.Instance));
            myLogger.Trace("Coverage session '{0}' finished", sessionId);
          });
        // Removing the entry when the lifetime terminates frees the session id for a later
        // PrepareCoverageSession call.
        coverageSession.Lifetime.AddAction(() =>
          {
            lock (mySessionsAccess)
              mySessions.Remove(sessionId);
          });

        // The entry is stored and the session started while the lock is still held, so an
        // AddCoverageConfiguration for this id, which takes the same lock for its lookup, only
        // sees the session once it is fully set up.
        mySessions[sessionId] = new CoverageSessionInfo(coverageSession, callbackService, workspaceId);
        myLogger.Trace("Starting coverage session '{0}' for client '{1}' using workspace '{2}'...", sessionId, clientId, workspaceId);
        coverageSession.Start(expectedRunIds.ToArray());
      }
    }

    /// <summary>
    /// Builds a standalone launch configuration for one run, starting the named task runner from
    /// the server directory and pointing it at the local unit test server, then adds it to an
    /// existing session. The lock covers only the lookup; an unknown session id throws.
    /// </summary>
    public void AddCoverageConfiguration(string sessionId, string runId, string taskRunnerName, CoverageFilterSet coverageFilters, AttributeFilterSet attributeFilters)
    {
      CoverageSessionInfo sessionInfo;
      lock (mySessionsAccess)
      {
        if (!mySessions.TryGetValue(sessionId, out sessionInfo))
          throw new ApplicationException(string.Format("Session '{0}' not found", sessionId));
      }

      var config = myConfigurationFactory.CreateConfiguration(ConfigurationContext.Project);
      config.SetStandaloneArgument(
        TaskRunnerHelpers.GetTaskRunnerExecutablePath(taskRunnerName), TaskRunnerHelpers.GetTaskRunnerArguments(myUnitTestServer.PortNumber, runId), string.Empty, true);
      var preDefinedFilters = myFiltersProvider.GetCoverageFilters();
      // Client include filters are used unchanged; the predefined exclude filters are appended to
      // the client's excludes, and Distinct drops any that appear in both.
      var filters = new CoverageFilterSet(coverageFilters.IncludeFilters, coverageFilters.ExcludeFilters.Concat(preDefinedFilters.ExcludeFilters).Distinct());
      var attributesFilter = myFiltersProvider.GetAttributeFilters();
      // Attribute filters are merged the same way: client excludes plus predefined excludes,
      // without duplicates.
      var filterAttrSet = new AttributeFilterSet(attributeFilters.ExcludeFilters.Concat(attributesFilter.ExcludeFilters).Distinct());
      config.SetFilters(filters);
      config.SetAttributeFilters(filterAttrSet);

      // The callback asks the client to stop this run; CatchSilent keeps a failure on the client
      // channel from propagating back into the coverage session.
      sessionInfo.CoverageSession.AddConfiguration(config, runId, null,
        () =>
          {
            myLogger.CatchSilent(() => sessionInfo.CallbackHandler.StopRun(runId));
          });
    }

    /// <summary>
    /// Unknown or already removed session ids are silently ignored. A non-empty error is reported
    /// to the workspace before the session is aborted, and the abort itself runs outside the lock.
    /// </summary>
    public void AbortCoverageSession(string sessionId, string error = null)
    {
      CoverageSessionInfo session;
      lock (mySessionsAccess)
      {
        if (!mySessions.TryGetValue(sessionId, out session))
          return;
      }

      if (!string.IsNullOrEmpty(error))
        myWorkspaceHostsAccessor.ExecuteWithWorkspaceHost(session.WorkspaceId, host => host.GetService<IWorkspaceUnitTestSessionManager>().HandleErrorReceived(error));

      session.CoverageSession.Abort();
    }
  }
}
