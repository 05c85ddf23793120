/*
 * Reads the next non-keyed bag value as the command name, under the name "Command", passing the
 * string through unchanged.
 */
using JetBrains.Core;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class CommandNameParameter : NonKeyedParameterBase<string>
  {
    public CommandNameParameter(IParametersBag bag)
      : base("Command", bag, commandName => new Maybe<string>(commandName))
    {
    }
  }
}
