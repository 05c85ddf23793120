/*
 * Contract for components that each write their own parsed options into a coverage configuration.
 */
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal interface ICoverageConfigurationParametersProcessor
  {
    void ApplyParameters(ICoverageConfiguration configuration);
  }
}
