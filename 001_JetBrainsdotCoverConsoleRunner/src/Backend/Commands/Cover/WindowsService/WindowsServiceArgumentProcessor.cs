/*
 * Collects the settings for profiling a Windows service and applies them to the coverage
 * configuration. The constructor requires a non-empty ServiceName and validates it immediately. It
 * also reads an optional StartDependentServices flag and takes the service arguments from
 * ServiceArguments or Arguments. ApplyParameters passes the name, the arguments (empty if absent)
 * and the flag (false if absent) to the configuration. The profiler callbacks add no default
 * filters, never decline a connecting process, do nothing when profiling finishes, and report
 * native images as supported.
 */
using System.Collections.Generic;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.Profiler.Host;
using JetBrains.ProfilingInstance;
using JetBrains.Util;

#nullable enable

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.WindowsService
{
  internal class WindowsServiceArgumentProcessor : IProfilerArgumentProcessor, ICoverageConfigurationParametersProcessor
  {
    public WindowsServiceArgumentProcessor(CommandExecutionContext context, IParametersBag bag)
    {
      myServiceName = new StringParameter(
        bag,
        new NotEmptyStringValueValidator("ServiceName"),
        "ServiceName");

      // Validating in the constructor ties the ServiceName check to building the processor, before
      // ApplyParameters reads Value.
      myServiceName.ValidateHasValue();

      myStartDependentServices = new BoolParameter(
        bag,
        "StartDependentServices");

      var analyzeServiceArguments = new BoolParameter(
        bag,
        "AnalyzeServiceArguments");

      // AnalyzeServiceArguments defaults to true when absent. Its value only configures how the
      // arguments parameter is built and is not stored.
      myServiceArguments = new TargetArgumentsParameter(
        bag,
        analyzeServiceArguments.GetValueSafe(true),
        context.PathConverter,
        "ServiceArguments",
        "Arguments");
    }

    public void ApplyParameters(ICoverageConfiguration configuration)
    {
      configuration.SetWindowsServiceArgument(
        myServiceName.Value,
        myServiceArguments.GetValueSafe(string.Empty),
        myStartDependentServices.GetValueSafe(false));
    }

    public IEnumerable<CoverageFilter> GetDefaultCoverageFilters()
    {
      return EmptyList<CoverageFilter>.Instance;
    }

    public IEnumerable<AttributeFilter> GetDefaultAttributeFilters()
    {
      return EmptyList<AttributeFilter>.Instance;
    }

    public void OnCoreConnecting(ProfileeProcessInfo profileeProcessInfo, out bool shouldDecline)
    {
      // Every connecting process is accepted.
      shouldDecline = false;
    }

    public void OnProfilingFinished(ExitCodeGetter exitCodeGetter)
    {
    }

    public ProfilerControlMode ProfilerControlMode => ProfilerControlMode.Any;

    public bool SupportsNativeImages(out string? explanationText)
    {
      explanationText = null;
      // Native images are always reported as supported, with no explanation text.
      return true;
    }

    private readonly IParameter<string> myServiceName;
    private readonly IParameter<bool> myStartDependentServices;
    private readonly IParameter<string> myServiceArguments;
  }
}
