// The client core under the names the remote server's files use (JetBrains.dotCover.Core.*): the
// default filters, the profiler launch of a task runner, and the client core's components.
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.Profiler.Host;
using JetBrains.ProfilingInstance;

namespace JetBrains.dotCover.Core.Filtering.Model.Interface
{
  /// <summary>The filters every coverage session applies besides its own.</summary>
  public interface IDefaultFiltersProvider
  {
    CoverageFilterSet GetCoverageFilters();
    AttributeFilterSet GetAttributeFilters();
  }
}

namespace JetBrains.dotCover.Core.ProfilerLauncher.Model.Interface
{
  /// <summary>What a coverage configuration is made for.</summary>
  public enum ConfigurationContext
  {
    /// <summary>A process that the server starts and that connects back to one of its ports.</summary>
    OpenPort
  }

  public interface ICoverageConfiguration : ClientCore.ProfilerLauncher.Model.Interface.ICoverageConfiguration
  {
    /// <summary>Profiles the executable; with skipCoverage its own code is not covered. No process filters means all.</summary>
    void SetStandaloneArgument(string executable, string arguments, string workingDirectory, bool skipCoverage,
      ProcessFilterSet processFilters);
  }

  public interface IConfigurationFactory
  {
    ICoverageConfiguration CreateConfiguration(ConfigurationContext context);
  }

  public interface IProfilerResultsHandler : ClientCore.ProfilerLauncher.Model.Interface.IProfilerResultsHandler { }

  public interface IProfilerLauncher
  {
    IProfilingInstance StartProfiling(ICoverageConfiguration configuration, IProfilerResultsHandler resultsHandler);
  }

  /// <summary>An alert of the profiler host, or of the core in one profiled process.</summary>
  public class MessageInfo
  {
    public MessageInfo(AlertEventArgs args)
      : this(args, 0, null)
    {
    }

    public MessageInfo(AlertEventArgs args, int processId, string executableName)
    {
      Message = args.Message;
      Severity = args.Severity;
      ExecutableName = executableName;
    }

    public string Message { get; }
    public AlertSeverity Severity { get; }

    /// <summary>Null for an alert of the host.</summary>
    public string ExecutableName { get; }
  }
}

namespace JetBrains.dotCover.Core.SimpleContainer
{
  using JetBrains.dotCover.ClientCore.Filtering.Model.Interface;
  using JetBrains.dotCover.ClientCore.SimpleContainer;
  using JetBrains.dotCover.Core.Filtering.Model.Impl;
  using JetBrains.dotCover.Core.ProfilerLauncher.Impl;
  using JetBrains.dotCover.Shared.LightContainer;

  public static class CoreComponentsFactory
  {
    public static void AddShellComponents(IModifiableContainer container)
    {
      ClientCoreComponentsFactory.AddShellComponents(container);
      container.AddComponent(new DefaultFiltersProvider(container.GetComponent<ISystemModuleFiltersProvider>(),
        container.GetComponent<IGeneratedCodeFiltersProvider>()));
      container.AddComponent(new TaskRunnerConfigurationFactory());
      container.AddComponent(new TaskRunnerProfilerLauncher());
    }

    public static void AddWorkspaceComponents(IModifiableContainer container) =>
      ClientCoreComponentsFactory.AddWorkspaceComponents(container);

    public static void AddSnapshotComponents(IModifiableContainer container) =>
      ClientCoreComponentsFactory.AddSnapshotComponents(container);
  }
}
