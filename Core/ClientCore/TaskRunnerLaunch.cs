// The client core's parts under the names the remote server's files use (JetBrains.dotCover.Core.*)
// for the coverage of unit-test task runners: default filters, configuration and launcher.
using System;
using System.Linq;
using JetBrains.dotCover.ClientCore.Filtering.Model.Interface;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Impl;
using JetBrains.dotCover.Core.Filtering.Model.Interface;
using JetBrains.dotCover.Core.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.Profiler.Profile;
using JetBrains.Profiler.Profile.Bridge;
using JetBrains.ProfilingInstance;

namespace JetBrains.dotCover.Core.Filtering.Model.Impl
{
  /// <summary>Leaves out the runtime's own modules and generated code.</summary>
  public class DefaultFiltersProvider : IDefaultFiltersProvider
  {
    private readonly ISystemModuleFiltersProvider mySystemModuleFiltersProvider;
    private readonly IGeneratedCodeFiltersProvider myGeneratedCodeFiltersProvider;

    public DefaultFiltersProvider(ISystemModuleFiltersProvider systemModuleFiltersProvider,
      IGeneratedCodeFiltersProvider generatedCodeFiltersProvider)
    {
      mySystemModuleFiltersProvider = systemModuleFiltersProvider;
      myGeneratedCodeFiltersProvider = generatedCodeFiltersProvider;
    }

    public CoverageFilterSet GetCoverageFilters() =>
      new CoverageFilterSet(null, mySystemModuleFiltersProvider.GetExcludeModuleMasks().Select(mask => new CoverageFilter(mask)));

    public AttributeFilterSet GetAttributeFilters() => new AttributeFilterSet(myGeneratedCodeFiltersProvider.GetAttributeFilters());
  }
}

namespace JetBrains.dotCover.Core.ProfilerLauncher.Impl
{
  /// <summary>A session that covers a process the server starts (under Mono).</summary>
  public class TaskRunnerCoverageConfiguration : CoverageConfiguration, ICoverageConfiguration
  {
    /// <summary>The started process's own code is not covered, only its children's.</summary>
    public bool SkipCoverage { get; private set; }

    public void SetStandaloneArgument(string executable, string arguments, string workingDirectory, bool skipCoverage,
      ProcessFilterSet processFilters)
    {
      SkipCoverage = skipCoverage;
      SetMonoArgument(executable, arguments, workingDirectory, false, processFilters);
    }
  }

  public class TaskRunnerConfigurationFactory : IConfigurationFactory
  {
    public ICoverageConfiguration CreateConfiguration(ConfigurationContext context) => new TaskRunnerCoverageConfiguration();
  }

  /// <summary>
  /// Covers a task runner with the Mono launcher; with SkipCoverage the runner's own process gives
  /// no snapshot, only the processes it starts do.
  /// </summary>
  public class TaskRunnerProfilerLauncher : IProfilerLauncher
  {
    private readonly MonoProfilerLauncher myLauncher = new MonoProfilerLauncher();

    public IProfilingInstance StartProfiling(ICoverageConfiguration configuration, IProfilerResultsHandler resultsHandler)
    {
      var skip = (configuration as TaskRunnerCoverageConfiguration)?.SkipCoverage == true;
      return (IProfilingInstance) myLauncher.StartProfiling(configuration, resultsHandler, skip ? new RunnerSkipper(configuration) : null);
    }

    /// <summary>Turns away the runner's own process (the launcher names it by the configured executable).</summary>
    private sealed class RunnerSkipper : ICustomProfilingViewer
    {
      private readonly string myExecutable;

      public RunnerSkipper(ICoverageConfiguration configuration) => myExecutable = ((CoverageConfiguration) configuration).Executable;

      public void BeforeProfilingStarted(JetBrains.Lifetimes.Lifetime lifetime, IHostProfileSubscription subscription) =>
        subscription.Connecting.Advise(lifetime, e => e.Cancel |= e.ProfileeProcessInfo.Executable == myExecutable);
    }
  }
}
