/*
 * Contract for a source of analyze commands: it supplies help text and builds a command from the
 * execution context and parameter bag.
 */
#region Using Directives

using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

#endregion

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  /// <summary>
  /// dotCover command factory.
  /// </summary>
  internal interface IAnalyzeCommandFactory
  {
    IHelpResource Help { get; }

    IConsoleCommand CreateAnalyze(CommandExecutionContext context, IParametersBag bag);
  }
}
