/*
 * Declares the "cover-mono" command. Its processor factory creates
 * MonoStandaloneArgumentProcessor, whose constructor searches for the mono executable and throws
 * CommandExecutionException when none is found, or, on Windows, when more than one installation is
 * registered.
 */
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal class CoverMonoCommandFactory : CoverCommandFactoryBase
  {
    public CoverMonoCommandFactory()
      : base("cover-mono", "mono", new HelpResource("CoverMonoCommandHelp.txt"), SupportedPlatforms.All, System.Array.Empty<string>())
    {
    }

    public override IProfilerArgumentProcessor CreateProfilerArgumentProcessor(CommandExecutionContext context, IParametersBag bag, FileSystemPath tempDir, bool collectPerTest)
    {
      return new MonoStandaloneArgumentProcessor(context, bag, tempDir, collectPerTest);
    }
  }
}
