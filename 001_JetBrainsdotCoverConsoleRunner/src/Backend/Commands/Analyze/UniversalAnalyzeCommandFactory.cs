/*
 * Exposes an IAnalyzeCommandFactory as a named console command: the wrapped factory's Help feeds
 * the base constructor, and command creation is forwarded to its CreateAnalyze.
 */
#region Using Directives

using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

#endregion

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Analyze
{
  /// <summary>
  /// Universal dotCover command factory.
  /// </summary>
  internal class UniversalAnalyzeCommandFactory : ConsoleCommandFactoryBase
  {
    private readonly IAnalyzeCommandFactory myBaseFactory;

    public UniversalAnalyzeCommandFactory(IAnalyzeCommandFactory baseFactory, string name, string shortName, params string[] aliases)
      :base(name, shortName, baseFactory.Help, true, SupportedPlatforms.All, aliases)
    {
      myBaseFactory = baseFactory;
    }

    /// <summary>
    /// The commandName argument is ignored, so the name, short name and every alias build the same
    /// command.
    /// </summary>
    public override IConsoleCommand CreateCommand(string commandName, CommandExecutionContext context, IParametersBag bag) => myBaseFactory.CreateAnalyze(context, bag);
  }
}
