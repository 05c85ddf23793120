/*
 * Static factories fill an IModifiableContainer in three layers: shell components, then workspace
 * components, then snapshot components, each factory adding its own module's parts to its layer.
 * The order of the calls matters where one component reads another from the container: the merger
 * picks up a progress tracker only if one is already there, and the coverage tree model needs a
 * tree build configurator that the workspace layer adds.
 */
using JetBrains.Application.Threading;
using JetBrains.dotCover.ClientCore.Filtering.Model.Interface;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Impl;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Impl;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.dotCover.Workspace.Contract;
using JetBrains.dotCover.Workspace.Contract.UnitTesting;
using JetBrains.dotCover.Workspace.Contract.WorkspaceCore;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Impl.CoverageTree.Model;
using JetBrains.dotCover.Workspace.Impl.CoverageTree.Model.Interface;
using JetBrains.dotCover.Workspace.Impl.Reporting.Model;
using JetBrains.dotCover.Workspace.Impl.Reporting.Model.Html;
using JetBrains.dotCover.Workspace.Impl.Reporting.Model.Json;
using JetBrains.dotCover.Workspace.Impl.Reporting.Model.Xml;

namespace JetBrains.dotCover.Shared.SimpleContainer
{
  /// <summary>The shell components every part of the product shares.</summary>
  public static class SharedComponentsFactory
  {
    public static void AddShellComponents(IModifiableContainer container)
    {
      // Threading, locks and the logger provider are added as single instances that every other
      // layer can look up.
      container.AddComponent(new SimpleThreading());
      container.AddComponent(new SimpleShellLocks());
      container.AddComponent(new LoggerProvider());
    }
  }
}

namespace JetBrains.dotCover.DataAccess.SimpleContainer
{
  /// <summary>The snapshot storage components.</summary>
  public static class DataAccessComponentsFactory
  {
    public static void AddShellComponents(IModifiableContainer container)
    {
      // One manager instance serves every storage in the container.
      container.AddComponent(new CoverageSnapshotManager());
    }
  }
}

namespace JetBrains.dotCover.Workspace.SimpleContainer
{
  /// <summary>The components that work on snapshots: merging, the coverage tree and reports.</summary>
  public static class WorkspaceComponentsFactory
  {
    /// <summary>The services a workspace offers to remote clients.</summary>
    public static void AddShellComponents(IModifiableContainer container)
    {
      // Only service descriptors for the two contract types are added here, no implementations of
      // them.
      container.AddComponent(new ServiceDescriptor(typeof(IWorkspaceSnapshotManager)));
      container.AddComponent(new ServiceDescriptor(typeof(IUnitTestSessionsManager)));
    }

    public static void AddWorkspaceComponents(IModifiableContainer container)
    {
      // TryGetComponent gives null when no tracker is registered yet, and the merger then reports
      // no progress, so a tracker must be added before this call to be used.
      container.AddComponent(new SnapshotMerger(container.TryGetComponent<IWorkspaceProgressTracker>()));
      // The handler is given the whole container rather than single components.
      container.AddComponent(new SnapshotChangeHandler(container));
      container.AddComponent(new CoverageTreeBuildConfigurator());
      container.AddComponent(new HotSpotsBuildConfigurator());
      container.AddComponent(new ReportBuilderSettings());
    }

    /// <summary>The opened snapshot's tree (also its filters and grouping) and the report builders reading it.</summary>
    public static void AddSnapshotComponents(IModifiableContainer container)
    {
      // Unlike the merger's lookup, this one expects an ICoverageTreeBuildConfigurator to be
      // present, such as the one AddWorkspaceComponents adds, so that layer must be filled first.
      var model = new CoverageTreeModel(container.GetComponent<ICoverageTreeBuildConfigurator>());
      container.AddComponent(model);
      // Every report builder gets the same model instance, so all reports read one tree with its
      // filters and grouping.
      container.AddComponent(new XmlReportBuilder(model));
      container.AddComponent(new DetailedXmlReportBuilder(model));
      container.AddComponent(new TeamCityReportBuilder(model));
      container.AddComponent(new UncoveredLinesReportBuilder(model));
      container.AddComponent(new HtmlReportBuilder(model));
      container.AddComponent(new JsonReportBuilder(model));
      container.AddComponent(new NDependReportBuilder(model));
      container.AddComponent(new SummaryXmlReportBuilder(model));
    }
  }
}

namespace JetBrains.dotCover.ClientCore.SimpleContainer
{
  /// <summary>The components of the client side: workspaces, default filters and the profiler launch.</summary>
  public static class ClientCoreComponentsFactory
  {
    public static void AddShellComponents(IModifiableContainer container)
    {
      // Client-wide parts: the workspace registry, the system-module and generated-code filter
      // providers the default filters use, and the configuration factory.
      container.AddComponent(new WorkspacesRegistry());
      container.AddComponent(new SystemModuleFiltersProvider());
      container.AddComponent(new GeneratedCodeFiltersProvider());
      container.AddComponent(new ConfigurationFactory());
    }

    public static void AddWorkspaceComponents(IModifiableContainer container)
    {
      // Each workspace gets its own Mono profiler launcher.
      container.AddComponent(new MonoProfilerLauncher());
    }

    /// <summary>
    /// Adds nothing; the client core has no per-snapshot components.
    /// </summary>
    public static void AddSnapshotComponents(IModifiableContainer container)
    {
    }
  }
}
