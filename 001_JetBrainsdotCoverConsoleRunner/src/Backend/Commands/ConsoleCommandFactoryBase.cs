/*
 * Base for command factories: it keeps a command's name, short name, help and XML-configuration
 * flag, and answers whether a typed command word or a platform belongs to this command. Subclasses
 * only supply CreateCommand.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;   
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands
{
	internal abstract class ConsoleCommandFactoryBase : IConsoleCommandFactory
	{
		readonly ISet<PlatformUtil.Platform> mySupportedPlatforms; 
		readonly ISet<string> myAliases;

		public string Name { get; }
		public string ShortName { get; }
		public bool SupportsXmlConfiguration { get; }
		public abstract IConsoleCommand CreateCommand(string commandName, CommandExecutionContext context, IParametersBag bag);

		protected ConsoleCommandFactoryBase(string name, string shortName,
			[NotNull] IHelpResource help, bool supportsXmlConfiguration,
			[NotNull] PlatformUtil.Platform[] supportedPlatforms,
			params string[] aliases)
		{
			Name = name;
			ShortName = shortName;
			Help = help;
			SupportsXmlConfiguration = supportsXmlConfiguration;
			mySupportedPlatforms = new HashSet<PlatformUtil.Platform>(supportedPlatforms);
			// Aliases match ignoring case under the invariant culture, and the name and short name
			// are added to them, so a factory built with "version" and "v" accepts "Version", "V"
			// and "version" alike.
			myAliases = (new HashSet<string>(aliases, StringComparer.InvariantCultureIgnoreCase)).AddRangeFluent(new[] { name, ShortName });
		}

		public bool CanHandle(string commandName)
		{
			return myAliases.Contains(commandName);
		}

		public bool IsSupportedForPlatform(PlatformUtil.Platform platform)
		{
			return mySupportedPlatforms.Contains(platform);
		}

		public IHelpResource Help { get; }
	}
}
