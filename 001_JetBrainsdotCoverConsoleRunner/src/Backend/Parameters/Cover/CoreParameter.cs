/*
 * Reads the core profiler settings of a cover command from a parameters bag: symbol server access,
 * core configuration, debug and instruction set, log masks, symbol search paths, NGen disabling
 * and the automatic finish timeout. Each parameter object is built in the constructor, and
 * building one consumes its key from the bag. The timeout can be supplied by the caller or,
 * through the shorter constructor, read from the same bag.
 */
#region

using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Standard;

#endregion

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Cover
{
  internal class CoreParameter
  {
    private readonly BoolParameter myAllowSymbolServer;
    private readonly StringParameter myCoreConfiguration;
    private readonly StringParameter myCoreDebug;
    private readonly StringParameter myCoreInstructionSet;
    private readonly StringsParameter myCoreLogMask;
    /// <summary>
    /// Typed as the interface, so a caller can pass in a timeout parameter it has already created.
    /// </summary>
    private readonly IParameter<string> myFinishProfilingAutomaticallyTimeout;
    private readonly StringsParameter myPdbServerLogMask;
    private readonly StringsParameter mySymbolSearchPaths;
    private readonly BoolParameter myDisableNgen;

    public CoreParameter(IParametersBag bag, IParameter<string> finishProfilingAutomatically)
    {
      myAllowSymbolServer = new BoolParameter(bag, false, "AllowSymbolServerAccess");
      myCoreConfiguration = new StringParameter(bag, "CoreConfiguration");
      myCoreDebug = new StringParameter(bag, "CoreDebug");
      myCoreInstructionSet = new StringParameter(bag, "CoreInstructionSet");
      myCoreLogMask = new StringsParameter(bag, "CoreLogMask");
      myFinishProfilingAutomaticallyTimeout = finishProfilingAutomatically;
      myPdbServerLogMask = new StringsParameter(bag, "PdbServerLogMask");
      // Accepts either key spelling, and its values are split on ';'.
      mySymbolSearchPaths = new StringsParameter(bag, "SymbolSearchPath", "SymbolSearchPaths");
      myDisableNgen = new BoolParameter(bag, false, "DisableNGen");
    }

    /// <summary>
    /// The argument is evaluated before the main constructor's body runs, so the
    /// FinishProfilingAutomaticallyTimeout key is consumed from the bag before any of the other
    /// keys.
    /// </summary>
    public CoreParameter(IParametersBag bag) : this(bag, new StringParameter(bag, "FinishProfilingAutomaticallyTimeout"))
    {
    }
  }
}
