/*
 * Applies a parameter to an ICoverageConfiguration and handles an exit code that may be null.
 */
using JetBrains.dotCover.Core.ProfilerLauncher.Model.Interface;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Cover.Argument
{
  public interface ICoreArgumentParameter
  {
    void Apply(ICoverageConfiguration configuration);

    void HandleExitCode(int? exitCode);
  }
}
