/*
 * Supplies profiler settings for the cover-everything mode. The only user input it reads is the
 * process filter set, which it passes to the configuration's everything argument. It adds no
 * default coverage or attribute filters and accepts every connecting profilee process. It does
 * nothing when profiling ends, reports native images as supported and allows only instance
 * commands as profiler control.
 */
using System.Collections.Generic;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.Profiler.Host;
using JetBrains.ProfilingInstance;
using JetBrains.Annotations;
using JetBrains.Util;
using JetBrains.Util.Extension;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Everything
{
  internal class EverythingArgumentProcessor : IProfilerArgumentProcessor, ICoverageConfigurationParametersProcessor
  {
    [NotNull] private readonly IParameter<ProcessFilterSet> myProcessFilters;

    public EverythingArgumentProcessor([NotNull] IParametersBag bag)
    {
      myProcessFilters = new ProcessFiltersParameter(bag);
    }

    public void ApplyParameters(ICoverageConfiguration configuration)
    {
      // The filter value is read only here, when the configuration is applied; the constructor
      // just binds the parameter to the bag.
      configuration.SetEverythingArgument(myProcessFilters.GetValueSafe());
    }

    public IEnumerable<CoverageFilter> GetDefaultCoverageFilters()
    {
      return EmptyList<CoverageFilter>.Instance;
    }

    public IEnumerable<AttributeFilter> GetDefaultAttributeFilters()
    {
      return EmptyList<AttributeFilter>.Instance;
    }

    public void OnCoreConnecting([NotNull] ProfileeProcessInfo profileeProcessInfo, out bool shouldDecline)
    {
      shouldDecline = false;
    }

    public void OnProfilingFinished([NotNull] ExitCodeGetter exitCodeGetter) { }

    public ProfilerControlMode ProfilerControlMode => ProfilerControlMode.InstanceCommandsOnly;

    public bool SupportsNativeImages(out string? explanationText)
    {
      explanationText = null;
      return true;
    }
  }
}
