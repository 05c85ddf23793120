/*
 * Defines a Windows-only command whose name strings include "cover-service", "cs" and
 * "analyze-service". Building its argument processor first calls AssertPerTestNotSupported with
 * the per-test flag, then returns a processor that reads the service settings from the same
 * parameter bag.
 */
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.WindowsService
{
  internal class CoverServiceCommandFactory : CoverCommandFactoryBase
  {
    public CoverServiceCommandFactory() :
      base(
        "cover-service",
        "cs",
        new HelpResource("CoverServiceCommandHelp.txt"),
        SupportedPlatforms.Windows,
        "analyze-service",
        "as",
        "analyse-service")
    {
    }

    public override IProfilerArgumentProcessor CreateProfilerArgumentProcessor(CommandExecutionContext context,
      IParametersBag bag, FileSystemPath tempDir, bool collectPerTest)
    {
      AssertPerTestNotSupported(collectPerTest, "cover-service");

      return new WindowsServiceArgumentProcessor(context, bag);
    }
  }
}
