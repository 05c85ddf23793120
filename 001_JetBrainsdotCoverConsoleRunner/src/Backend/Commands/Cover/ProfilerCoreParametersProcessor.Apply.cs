/*
 * Turns the parsed core options into one SetCoreOptions call on the session configuration, and
 * fills in a default for each option that was never given.
 */
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal partial class ProfilerCoreParametersProcessor
  {
    /// <summary>
    /// Hands the core options that were given to the session; native images stay allowed only
    /// where the target supports them.
    /// </summary>
    public void ApplyParameters(ICoverageConfiguration configuration)
    {
      // NGen ends up disabled if it was asked for, or if the profiler argument processor says the
      // target cannot use native images. In that case the explanation goes only to the internal
      // messages.
      var disableNgen = myDisableNgen.GetValueSafe(false);
      if (!disableNgen && !myProfilerArgumentProcessor.SupportsNativeImages(out var explanation))
      {
        myMessageWriter.WriteInternalMessage(explanation);
        disableNgen = true;
      }

      // Each GetValueSafe call returns its argument when the option is unset. The timeout alone
      // stays null, which the interface reads as never finishing automatically.
      configuration.SetCoreOptions(
        myAllowSymbolServer.GetValueSafe(false),
        mySymbolSearchPaths.GetValueSafe(new string[0]),
        myCoreConfiguration.GetValueSafe(default(Profiler.CoreConfiguration)),
        myCoreDebug.GetValueSafe(default(Profiler.CoreDebug)),
        myCoreInstructionSet.GetValueSafe(default(Profiler.InstructionSet)),
        myFinishProfilingAutomaticallyTimeout.HasValue ? myFinishProfilingAutomaticallyTimeout.Value : (System.TimeSpan?) null,
        disableNgen,
        myCoreLogMask.GetValueSafe(default(Profiler.Windows.Options.CoreLogMask)),
        myPdbServerLogMask.GetValueSafe(default(Profiler.Windows.Options.PdbServerLogMask)));
    }
  }
}
