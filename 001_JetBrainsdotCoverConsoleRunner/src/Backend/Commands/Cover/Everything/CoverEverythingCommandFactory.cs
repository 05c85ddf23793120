/*
 * Registers the cover-everything command as Windows-only, with short name ce and three alias
 * names. It builds the command's argument processor over the parameters bag, but first rejects a
 * request for per-test collection.
 */
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Everything
{
  internal class CoverEverythingCommandFactory : CoverCommandFactoryBase
  {
    public CoverEverythingCommandFactory()
      : base(
        "cover-everything", "ce", new HelpResource("CoverEverythingCommandHelp.txt"),
        SupportedPlatforms.Windows, new[] { "analyze-everything", "ae", "analyse-everything" })
    {
    }

    public override IProfilerArgumentProcessor CreateProfilerArgumentProcessor(
      CommandExecutionContext context, IParametersBag bag, FileSystemPath? tempDir, bool collectPerTest)
    {
      AssertPerTestNotSupported(collectPerTest, "cover-everything");
      return new EverythingArgumentProcessor(bag);
    }
  }
}
