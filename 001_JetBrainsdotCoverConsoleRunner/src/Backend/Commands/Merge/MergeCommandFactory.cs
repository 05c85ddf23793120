/*
 * Registers the merge command under the names "merge" and "m" with its help resource, for all
 * platforms. It creates a new MergeCommand for each invocation; the command name parameter is not
 * used.
 */
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Merge
{
    internal class MergeCommandFactory : ConsoleCommandFactoryBase
    {
        public MergeCommandFactory() : base("merge", "m", new HelpResource("MergeCommandHelp.txt"), true, SupportedPlatforms.All)
        {
        }

        public override IConsoleCommand CreateCommand(string commandName, [NotNull] CommandExecutionContext context, [NotNull] IParametersBag bag)
        {
            return new MergeCommand(context, bag);
        }
    }
}
