/*
 * Per-target coverage control that also writes configuration options, exposes the target arguments
 * after patching and states which features it supports.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal interface ITargetExecutableSpecificCoverageController : ICoverageConfigurationParametersProcessor
  {
    string PatchedTargetArguments { get; }

    bool SupportsNativeImages(out string explanationText);
    
    bool SupportsCustomControlKinds();
  }
}
