/*
 * Holds the name, short name and help resource shared by command descriptors, and leaves argument
 * handling and command preparation to subclasses. NameEquals compares Name and ShortName,
 * case-insensitively, against the command word.
 */
using JetBrains.dotCover.ConsoleRunner.Commands;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands
{
  /// <summary>
  /// Base implementation for command descriptors.
  /// </summary>
  internal abstract class BaseCommandDescriptor : ICommandDescriptor
  {
    public string Name { get; private set; }

    public string ShortName { get; private set; }

    public IHelpResource Help { get; private set; }

    protected BaseCommandDescriptor(string name, string shortName, IHelpResource help)
    {
      Name = name;
      ShortName = shortName;
      Help = help;
    }

    public abstract bool AcceptsSimplifiedArguments(int argumentsNumber);

    public abstract string[] GetSimplifiedArgumentNames(int argumentsNumber);

    public abstract IValidatedCommand PrepareCommand(ICommandExecutionContext context);
  }
}
