/*
 * Registers the Windows-only cover-iis command with short name iis and its help text. It creates
 * an IisArgumentProcessor, which takes nothing from the bag, after rejecting a request for
 * per-test collection.
 */
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.IIS
{
  internal class CoverIisCommandFactory : CoverCommandFactoryBase
  {
    public CoverIisCommandFactory()
      : base(
        "cover-iis", "iis", new HelpResource("CoverIisCommandHelp.txt"), SupportedPlatforms.Windows)
    {
    }

    public override IProfilerArgumentProcessor CreateProfilerArgumentProcessor(
      CommandExecutionContext context, IParametersBag bag, FileSystemPath? tempDir, bool collectPerTest)
    {
      AssertPerTestNotSupported(collectPerTest, "cover-iis");
      return new IisArgumentProcessor();
    }
  }
}
