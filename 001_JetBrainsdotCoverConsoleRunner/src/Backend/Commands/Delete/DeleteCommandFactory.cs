/*
 * Registers the delete command under the names "delete" and "d" with its help resource, for every
 * platform. It builds a new DeleteCommand for each invocation; the command name passed in is not
 * used.
 */
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Delete
{
    internal class DeleteCommandFactory : ConsoleCommandFactoryBase
    {
        public DeleteCommandFactory() : base("delete", "d", new HelpResource("DeleteCommandHelp.txt"), true, SupportedPlatforms.All)
        {
        }

        public override IConsoleCommand CreateCommand(string commandName, [NotNull] CommandExecutionContext context, [NotNull] IParametersBag bag)
        {
            return new DeleteCommand(context, bag);
        }
    }
}
