/*
 * Registers the list command under the names "list" and "l" with its help resource, on all
 * platforms. It returns a new ListCommand for each call; the command name argument is not used.
 */
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.List
{
    internal class ListCommandFactory : ConsoleCommandFactoryBase
    {
        public ListCommandFactory() : base("list", "l", new HelpResource("ListCommandHelp.txt"), true, SupportedPlatforms.All)
        {
        }

        public override IConsoleCommand CreateCommand(string commandName, [NotNull] CommandExecutionContext context, [NotNull] IParametersBag bag)
        {
            return new ListCommand(context, bag);
        }
    }
}
