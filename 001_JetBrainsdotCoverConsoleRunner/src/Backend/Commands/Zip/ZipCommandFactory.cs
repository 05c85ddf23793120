using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Zip
{
	internal class ZipCommandFactory : ConsoleCommandFactoryBase
	{
		/// <summary>
		/// "zip" or "z"; accepts XML configuration; runs on every platform.
		/// </summary>
		public ZipCommandFactory()
			: base("zip", "z", new HelpResource("ZipCommandHelp.txt"), supportsXmlConfiguration: true, supportedPlatforms:SupportedPlatforms.All)
		{
		}

		public override IConsoleCommand CreateCommand(string commandName, CommandExecutionContext context, IParametersBag bag)
		{
			return new ZipCommand(context, bag);
		}
	}
}
