/*
 * Registers the help command under the names "help" and "h" with its own help resource, for every
 * platform. It creates a HelpCommand for each invocation and ignores the command name argument.
 */
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Help
{
    internal class HelpCommandFactory : ConsoleCommandFactoryBase
    {
        public HelpCommandFactory() : base("help", "h", new HelpResource("HelpCommandHelp.txt"), false, SupportedPlatforms.All)
        {
        }

        public override IConsoleCommand CreateCommand(string commandName, [NotNull] CommandExecutionContext context, [NotNull] IParametersBag bag)
        {
            return new HelpCommand(context, bag);
        }
    }
}
