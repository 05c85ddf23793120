// The client core's parts under the names the remote server's files use (JetBrains.dotCover.Core.*)
// for the coverage of unit-test task runners: default filters, configuration and launcher.
using System;
using System.Linq;
using JetBrains.dotCover.ClientCore.Filtering.Model.Interface;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Impl;
using JetBrains.dotCover.Core.Filtering.Model.Interface;
using JetBrains.dotCover.Core.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.Workspace.Contract.Filtering;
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

  /// <summary>Covers the task runners of unit-test launches; written with those launches.</summary>
  public class TaskRunnerProfilerLauncher : IProfilerLauncher
  {
    public IProfilingInstance StartProfiling(ICoverageConfiguration configuration, IProfilerResultsHandler resultsHandler) =>
      throw new NotImplementedException("Covering unit-test task runners is not written yet.");
  }
}
