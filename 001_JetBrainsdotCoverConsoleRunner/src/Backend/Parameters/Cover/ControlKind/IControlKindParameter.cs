/*
 * Applies a control-kind parameter to an ICoverageConfiguration and accepts an
 * IMeasureProfilingInstance through RegisterProfilingInstance.
 */
using JetBrains.dotCover.Core.ProfilerLauncher.Model.Interface;
using JetBrains.ProfilingInstance;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Cover.ControlKind
{
  public interface IControlKindParameter
  {
    void Apply(ICoverageConfiguration configuration);

    void RegisterProfilingInstance(IMeasureProfilingInstance instance);
  }
}
