/*
 * Registers the cover command, with short name c and aliases analyze, a and analyse, for all
 * platforms with its help text. It hands profiler argument handling to the standalone argument
 * processor, passing the temp directory and the per-test flag through.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal class CoverCommandFactory : CoverCommandFactoryBase
  {
    [NotNull] private static readonly string[] ourAliases = {"analyze", "a", "analyse"};

    public CoverCommandFactory()
      : base("cover",
        "c",
        new HelpResource("CoverCommandHelp.txt"),
        SupportedPlatforms.All,
        ourAliases) { }

    public override IProfilerArgumentProcessor CreateProfilerArgumentProcessor(CommandExecutionContext context, IParametersBag bag, FileSystemPath tempDir, bool collectPerTest) =>
      new CustomStandaloneArgumentProcessor(context, bag, tempDir, collectPerTest);
  }
}
