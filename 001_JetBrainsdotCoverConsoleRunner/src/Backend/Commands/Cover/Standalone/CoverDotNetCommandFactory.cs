/*
 * Declares the "cover-dotnet" command with its help text for all platforms. Its processor factory
 * passes the context, parameter bag, temp directory and per-test flag to
 * DotNetStandaloneArgumentProcessor, which locates the dotnet executable while it is being
 * constructed and can throw CommandExecutionException.
 */
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal class CoverDotNetCommandFactory : CoverCommandFactoryBase
  {
    public CoverDotNetCommandFactory()
      : base("cover-dotnet", "dotnet", new HelpResource("CoverDotNetCommandHelp.txt"), SupportedPlatforms.All, System.Array.Empty<string>())
    {
    }

    public override IProfilerArgumentProcessor CreateProfilerArgumentProcessor(CommandExecutionContext context, IParametersBag bag, FileSystemPath tempDir, bool collectPerTest)
    {
      return new DotNetStandaloneArgumentProcessor(context, bag, tempDir, collectPerTest);
    }
  }
}
