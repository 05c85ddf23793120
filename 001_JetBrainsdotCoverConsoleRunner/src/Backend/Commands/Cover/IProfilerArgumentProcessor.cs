/*
 * Profiler argument processors supply their own default exclusions, react when a profilee core
 * connects and when profiling ends, and state which control mode they allow.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.Profiler.Host;
using JetBrains.ProfilingInstance;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  /// <summary>
  /// InstanceServiceStarter rejects InstanceCommandsOnly without an instance ID, and rejects an
  /// instance ID under ControlForbidden; Any passes both checks.
  /// </summary>
  internal enum ProfilerControlMode
  {
    Any,
    InstanceCommandsOnly,
    ControlForbidden
  }

  internal interface IProfilerArgumentProcessor: ICoverageConfigurationParametersProcessor
  {
    [NotNull] 
    IEnumerable<CoverageFilter> GetDefaultCoverageFilters();

    [NotNull] 
    IEnumerable<AttributeFilter> GetDefaultAttributeFilters();

    void OnCoreConnecting([NotNull] ProfileeProcessInfo profileeProcessInfo, out bool shouldDecline);

    void OnProfilingFinished([NotNull] ExitCodeGetter exitCodeGetter);

    ProfilerControlMode ProfilerControlMode { get; }
    
    bool SupportsNativeImages(out string explanationText);
  }
}
