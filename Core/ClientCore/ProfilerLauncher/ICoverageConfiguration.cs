using System;
using System.Collections.Generic;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.Profiler;
using JetBrains.Profiler.Configuration.Options;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Profiler.Windows.Options;

namespace JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface
{
  /// <summary>
  /// The settings of one coverage session. Exactly one Set...Argument call names what is profiled;
  /// the other setters may be called in any order.
  /// </summary>
  public interface ICoverageConfiguration
  {
    void SetStandaloneArgument(string executable, string arguments, string workingDirectory,
      bool interceptConsoleOutput, ProcessFilterSet processFilters, ClrEngine clrEngine);

    void SetMonoArgument(string executable, string arguments, string workingDirectory,
      bool interceptConsoleOutput, ProcessFilterSet processFilters);

    void SetUnityArgument(string executable, string arguments, ProcessFilterSet processFilters);

    void SetWindowsServiceArgument(string serviceName, string arguments, bool startDependentServices);

    void SetIisArgument();

    void SetEverythingArgument(ProcessFilterSet processFilters);

    void SetFilters(CoverageFilterSet coverageFilters);

    void SetAttributeFilters(AttributeFilterSet attributeFilters);

    void SetTempPath(string tempPath);

    /// <summary>Settings are the endpoint for the remote kinds and null otherwise.</summary>
    void SetControlKindSettings(ControlKind controlKind, string settings);

    void SetStartImmediately(bool startImmediately);

    /// <summary>A null timeout means profiling is never finished automatically.</summary>
    void SetCoreOptions(bool allowSymbolServerAccess, IEnumerable<string> symbolSearchPaths,
      CoreConfiguration coreConfiguration, CoreDebug coreDebug, InstructionSet coreInstructionSet,
      TimeSpan? finishProfilingAutomaticallyTimeout, bool disableNgen, CoreLogMask coreLogMask,
      PdbServerLogMask pdbServerLogMask);
  }

  public interface IConfigurationFactory
  {
    ICoverageConfiguration CreateConfiguration();
  }
}
