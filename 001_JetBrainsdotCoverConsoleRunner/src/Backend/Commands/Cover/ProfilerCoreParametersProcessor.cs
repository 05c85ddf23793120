/*
 * Reads the profiler core options from the parameter bag into typed parameter objects while the
 * cover command is being assembled. CoverCommand then applies this processor to the coverage
 * configuration together with the other processors. The options cover symbol server access and
 * symbol search paths, core configuration, debug mode and instruction set, the automatic finish
 * timeout, NGen disabling, and log masks for the core and the PDB server.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Profiler.Factories;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Windows.Options;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;
using JetBrains.Profiler;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal partial class ProfilerCoreParametersProcessor : ICoverageConfigurationParametersProcessor
  {
    /// <summary>
    /// The same profiler argument processor instance that CoverCommand shares with its other
    /// configuration processors.
    /// </summary>
    [NotNull] private readonly IProfilerArgumentProcessor myProfilerArgumentProcessor;
    [NotNull] private readonly IMessageWriter myMessageWriter;
    [NotNull] private readonly IParameter<bool> myAllowSymbolServer;
    [NotNull] private readonly IParameter<IEnumerable<string>> mySymbolSearchPaths;
    [NotNull] private readonly IParameter<CoreConfiguration> myCoreConfiguration;
    [NotNull] private readonly IParameter<CoreDebug> myCoreDebug;
    [NotNull] private readonly IParameter<InstructionSet> myCoreInstructionSet;
    [NotNull] private readonly IParameter<TimeSpan> myFinishProfilingAutomaticallyTimeout;
    [NotNull] private readonly IParameter<bool> myDisableNgen;
    [NotNull] private readonly IParameter<CoreLogMask> myCoreLogMask;
    [NotNull] private readonly IParameter<PdbServerLogMask> myPdbServerLogMask;

    public ProfilerCoreParametersProcessor([NotNull] CommandExecutionContext context, [NotNull] IParametersBag bag,
      [NotNull] IProfilerArgumentProcessor profilerArgumentProcessor)
    {
      myProfilerArgumentProcessor = profilerArgumentProcessor;
      myMessageWriter = context.MessageWriter;
      myAllowSymbolServer = new BoolParameter(bag, "AllowSymbolServerAccess");
      // Search paths go through the context's path converter, as the output path does in
      // CoverageResultsProcessor.
      mySymbolSearchPaths = new SymbolSearchPathsParameter(bag, context.PathConverter);
      myCoreConfiguration = new SingleValueEnumParameter<CoreConfiguration>(bag, "CoreConfiguration");
      myCoreDebug = new SingleValueEnumParameter<CoreDebug>(bag, "CoreDebug");
      // Unlike the other enum options, this one gets an explicit list holding the enum's default
      // value, plus a false flag.
      myCoreInstructionSet = new SingleValueEnumParameter<InstructionSet>(bag, new[] { default(InstructionSet) }, false, "CoreInstructionSet");
      // Parsed into a TimeSpan by TimeoutParameter.
      myFinishProfilingAutomaticallyTimeout = new TimeoutParameter(bag, "FinishProfilingAutomaticallyTimeout");
      myDisableNgen = new BoolParameter(bag, "DisableNGen");
      // Both log masks are flag parameters, so several mask values can be combined for each log.
      myCoreLogMask = new EnumFlagsParameter<CoreLogMask>(bag, "CoreLogMask");
      myPdbServerLogMask = new EnumFlagsParameter<PdbServerLogMask>(bag, "PdbServerLogMask");
    }
  }
}
