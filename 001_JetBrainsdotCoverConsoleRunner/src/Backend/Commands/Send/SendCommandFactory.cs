/*
 * Registers the send command under the names "send" and "s", with its help text resource and
 * support for all platforms, and creates a new SendCommand for each call.
 */
using JetBrains.dotCover.Cli;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Send
{
  internal class SendCommandFactory : ConsoleCommandFactoryBase
  {
    public SendCommandFactory()
      : base("send", "s", new HelpResource("SendCommandHelp.txt"), false, SupportedPlatforms.All)
    {
    }

    public override IConsoleCommand CreateCommand(string commandName, CommandExecutionContext context, IParametersBag bag)
    {
      return new SendCommand(context, bag);
    }
  }
}
