/*
 * Records a coverage session's settings through the ICoverageConfiguration setters into properties
 * with private setters, which the launcher reads back. Standalone, Mono and Unity targets all go
 * through SetTarget. Windows service, IIS and all-processes targets only set UnsupportedTarget,
 * and the Mono launcher refuses those with NotSupportedException. Core options are accepted and
 * not kept. ConfigurationFactory makes a new instance on each call.
 */
using System;
using System.Collections.Generic;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.Profiler;
using JetBrains.Profiler.Configuration.Options;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Profiler.Windows.Options;

namespace JetBrains.dotCover.ClientCore.ProfilerLauncher.Impl
{
  /// <summary>
  /// The settings of one coverage session as the launcher reads them. Core options (symbols, NGen,
  /// core logs) concern the native core and are not kept.
  /// </summary>
  public class CoverageConfiguration : ICoverageConfiguration
  {
    /// <summary>
    /// Only SetTarget sets these five, so they stay null or false for an unsupported target.
    /// </summary>
    public string Executable { get; private set; }
    public string Arguments { get; private set; }
    public string WorkingDirectory { get; private set; }
    public bool InterceptConsoleOutput { get; private set; }
    public ProcessFilterSet ProcessFilters { get; private set; }
    /// <summary>
    /// Both filter sets start built from null arguments rather than as null, so a launcher can read
    /// them even if SetFilters or SetAttributeFilters was never called.
    /// </summary>
    public CoverageFilterSet Filters { get; private set; } = new CoverageFilterSet(null, null);
    public AttributeFilterSet AttributeFilters { get; private set; } = new AttributeFilterSet(null);
    public string TempPath { get; private set; }
    public ControlKind? ControlKind { get; private set; }

    /// <summary>The control kind's settings: for InProc, the endpoint of the remote profile that drives the cores.</summary>
    public string ControlSettings { get; private set; }

    /// <summary>Set only for a session that an instance controls: whether coverage is recorded from the start.</summary>
    public bool? StartImmediately { get; private set; }

    /// <summary>What was asked for that no launcher here can run, or null.</summary>
    public string UnsupportedTarget { get; private set; }

    public void SetStandaloneArgument(string executable, string arguments, string workingDirectory,
      bool interceptConsoleOutput, ProcessFilterSet processFilters, ClrEngine clrEngine) =>
      SetTarget(executable, arguments, workingDirectory, interceptConsoleOutput, processFilters);

    public void SetMonoArgument(string executable, string arguments, string workingDirectory,
      bool interceptConsoleOutput, ProcessFilterSet processFilters) =>
      SetTarget(executable, arguments, workingDirectory, interceptConsoleOutput, processFilters);

    /// <summary>
    /// Unity passes no working directory, and the Mono launcher then uses the current directory.
    /// Console output is not intercepted.
    /// </summary>
    public void SetUnityArgument(string executable, string arguments, ProcessFilterSet processFilters) =>
      SetTarget(executable, arguments, null, false, processFilters);

    /// <summary>
    /// SetTarget never clears UnsupportedTarget, so once it is set the session stays refused.
    /// </summary>
    public void SetWindowsServiceArgument(string serviceName, string arguments, bool startDependentServices) =>
      UnsupportedTarget = "Windows service " + serviceName;

    public void SetIisArgument() => UnsupportedTarget = "IIS";

    public void SetEverythingArgument(ProcessFilterSet processFilters) => UnsupportedTarget = "all processes";

    public void SetFilters(CoverageFilterSet coverageFilters) => Filters = coverageFilters;

    public void SetAttributeFilters(AttributeFilterSet attributeFilters) => AttributeFilters = attributeFilters;

    public void SetTempPath(string tempPath) => TempPath = tempPath;

    /// <summary>
    /// ControlKind stays null unless this is called, and the Mono launcher reads null as a session
    /// that no control kind drives.
    /// </summary>
    public void SetControlKindSettings(ControlKind controlKind, string settings)
    {
      ControlKind = controlKind;
      ControlSettings = settings;
    }

    /// <summary>
    /// Null until called. The Mono launcher reads null as recording from the start, and only a
    /// non-null value without a control kind gives the target its own input.
    /// </summary>
    public void SetStartImmediately(bool startImmediately) => StartImmediately = startImmediately;

    public void SetCoreOptions(bool allowSymbolServerAccess, IEnumerable<string> symbolSearchPaths,
      CoreConfiguration coreConfiguration, CoreDebug coreDebug, InstructionSet coreInstructionSet,
      TimeSpan? finishProfilingAutomaticallyTimeout, bool disableNgen, CoreLogMask coreLogMask,
      PdbServerLogMask pdbServerLogMask) { }

    /// <summary>
    /// Each call overwrites all five fields, including a null working directory, so a later target
    /// call wholly replaces an earlier one.
    /// </summary>
    private void SetTarget(string executable, string arguments, string workingDirectory, bool interceptConsoleOutput,
      ProcessFilterSet processFilters)
    {
      Executable = executable;
      Arguments = arguments;
      WorkingDirectory = workingDirectory;
      InterceptConsoleOutput = interceptConsoleOutput;
      ProcessFilters = processFilters;
    }
  }

  public class ConfigurationFactory : IConfigurationFactory
  {
    /// <summary>
    /// Each session gets its own configuration with empty filters, so no settings leak between
    /// sessions.
    /// </summary>
    public ICoverageConfiguration CreateConfiguration() => new CoverageConfiguration();
  }
}
