/*
 * Registers the version command under "version" and "v" on Windows, Linux and macOS, with no XML
 * configuration support. It creates a new VersionCommand for each invocation.
 */
using System;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Version
{
	internal class VersionCommandFactory : ConsoleCommandFactoryBase
	{
		public VersionCommandFactory()
			: base("version", "v", new HelpResource("VersionCommandHelp.txt"), supportsXmlConfiguration: false, supportedPlatforms: SupportedPlatforms.All)
		{
		}

		public override IConsoleCommand CreateCommand(string commandName, CommandExecutionContext context, IParametersBag bag)
		{
			return new VersionCommand(context, bag);
		}
	}
}
