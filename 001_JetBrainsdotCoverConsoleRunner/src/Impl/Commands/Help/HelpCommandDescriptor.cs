/*
 * Describes the help command, reached as "help" or "h", and turns one or two positional arguments
 * into named parameters. The first becomes the command to explain and the optional second becomes
 * the output file. PrepareCommand reads both names back from the context's parameter bag and hands
 * them to a HelpCommand.
 */
using System;
using JetBrains.dotCover.ConsoleRunner.Commands;
using JetBrains.dotCover.ConsoleRunner.Parameters;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Help
{
  internal class HelpCommandDescriptor : BaseCommandDescriptor
  {
    public static readonly ICommandDescriptor Instance = new HelpCommandDescriptor();

    private const string HelpCommandArgumentName = "HelpCommand";
    private const string HelpOutputFileArgumentName = "HelpOutputFile";

    private HelpCommandDescriptor()
      : base("help", "h", new HelpResource("HelpCommandHelp.txt"))
    {}

    /// <summary>
    /// Only one or two positional arguments are allowed; any other count makes this return false.
    /// </summary>
    public override bool AcceptsSimplifiedArguments(int argumentsNumber)
    {
      return argumentsNumber == 1 || argumentsNumber == 2;
    }

    /// <summary>
    /// Positions map to names in order, so two arguments become HelpCommand then HelpOutputFile.
    /// Any other count throws, so callers should check AcceptsSimplifiedArguments first.
    /// </summary>
    public override string[] GetSimplifiedArgumentNames(int argumentsNumber)
    {
      switch (argumentsNumber)
      {
        case 1:
          return new[] { HelpCommandArgumentName };
        case 2:
          return new[] { HelpCommandArgumentName, HelpOutputFileArgumentName };
        default:
          throw new ArgumentException("Specified arguments number is not supported")
            .AddData("Command name", () => Name)
            .AddData("Arguments number", () => argumentsNumber);
      }
    }

    public override IValidatedCommand PrepareCommand(ICommandExecutionContext context)
    {
      var helpedCommand = context.ParametersBag.GetValueOrNull(HelpCommandArgumentName);
      var helpOutputFile = context.ParametersBag.GetValueOrNull(HelpOutputFileArgumentName);
      return new HelpCommand(context, helpedCommand, helpOutputFile);
    }
  }
}
