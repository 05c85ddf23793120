/*
 * Supplies profiler settings for IIS coverage without reading any parameters: applying the
 * configuration only sets the IIS argument. It adds no default filters, declines no connecting
 * process and ignores the profilee exit code. It reports native images as supported and puts no
 * limit on profiler control.
 */
using System.Collections.Generic;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.Profiler.Host;
using JetBrains.ProfilingInstance;
using JetBrains.Util;
using JetBrains.Util.Extension;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.IIS
{
  internal class IisArgumentProcessor : IProfilerArgumentProcessor, ICoverageConfigurationParametersProcessor
  {
    public void ApplyParameters(ICoverageConfiguration configuration)
    {
      configuration.SetIisArgument();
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
      shouldDecline = false;
    }

    public void OnProfilingFinished(ExitCodeGetter exitCodeGetter) { }

    /// <summary>
    /// Unlike the cover-everything processor, this one allows any control mode, not only instance
    /// commands.
    /// </summary>
    public ProfilerControlMode ProfilerControlMode => ProfilerControlMode.Any;

    public bool SupportsNativeImages(out string? explanationText)
    {
      explanationText = null;
      return true;
    }
  }
}
