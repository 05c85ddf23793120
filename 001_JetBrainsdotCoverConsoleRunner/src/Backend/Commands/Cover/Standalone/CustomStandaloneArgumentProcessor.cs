/*
 * Argument processor for a target the user names: the executable path comes from the parameter bag
 * instead of a search. Its working-directory default is
 * DefaultTargetWorkingDirectory.TargetExecutable, not the Startup value that the dotnet and mono
 * processors use.
 */
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal class CustomStandaloneArgumentProcessor : StandaloneArgumentProcessorBase
  {
    public CustomStandaloneArgumentProcessor(
      CommandExecutionContext context,
      IParametersBag bag,
      FileSystemPath tempDir,
      bool collectPerTest)
      : base(
        context,
        bag,
        GetTargetExecutableParameterValue(bag, context.PathConverter),
        DefaultTargetWorkingDirectory.TargetExecutable,
        tempDir,
        collectPerTest)
    {
    }

    /// <summary>
    /// Static because it runs as a base-constructor argument, before the instance exists. The
    /// existence check runs before Value is read, so the path is checked before it reaches the base
    /// class.
    /// </summary>
    private static FileSystemPath GetTargetExecutableParameterValue(IParametersBag bag, PathConverter pathConverter)
    {
      var targetExecutableParameter = new PathParameter(bag, pathConverter, "TargetExecutable", "Executable");
      targetExecutableParameter.ValidateFileExists();
      return targetExecutableParameter.Value;
    }
  }
}
