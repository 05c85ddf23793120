/*
 * Console commands and their factories: a factory names a command and its short form, offers help,
 * tells whether XML configuration and a platform are supported, and creates the command for a
 * matching name.
 */
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend
{
  internal interface IConsoleCommand
  {
    void Execute();
  }

  internal interface IConsoleCommandFactory
  {
    string Name { get; }
    string ShortName { get; }

    [NotNull]
    IHelpResource Help { get; }

    bool SupportsXmlConfiguration { get; }
    bool CanHandle(string commandName);

    bool IsSupportedForPlatform(PlatformUtil.Platform platform);

    [NotNull]
    IConsoleCommand CreateCommand(string commandName, [NotNull] CommandExecutionContext context, [NotNull] IParametersBag bag);
  }
}
