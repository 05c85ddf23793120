/*
 * Base class for console commands. It keeps a command's name, short name, help and aliases, and
 * matches a typed command name against them. Its helpers turn malformed parameter values into
 * ValidationException. Subclasses supply Validate and Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands
{
  internal abstract class ConsoleCommandBase : IConsoleCommand
  {
    private readonly List<string> myAliases = new List<string>();

    /// <summary>
    /// The name and short name are always stored as aliases, ahead of any extra ones. For example,
    /// AnalyzeCommand matches "analyze", "a" and "analyse".
    /// </summary>
    protected ConsoleCommandBase(string name, string shortName, IHelpResource help, bool supportsXmlConfiguration = true, params string[] aliases)
    {
      Name = name;
      ShortName = shortName;
      Help = help;
      SupportsXmlConfiguration = supportsXmlConfiguration;
      myAliases.Add(name);
      myAliases.Add(shortName);
      myAliases.AddRange(aliases);
    }

    public string Name { get; private set; }
    public string ShortName { get; private set; }
    public IHelpResource Help { get; private set; }
    public bool SupportsXmlConfiguration { get; private set; }


    public bool CanHandle(string commandName)
    {
      // The comparison ignores case, so "ANALYSE" also selects AnalyzeCommand.
      return myAliases.Any(alias => string.Equals(alias, commandName, StringComparison.InvariantCultureIgnoreCase));
    }

    public abstract void Validate(CommandExecutionContext context);
    public abstract void Execute(CommandExecutionContext context);


    /// <summary>
    /// An exception of any type from the action is replaced by a ValidationException that names the
    /// parameter. The original exception is not attached.
    /// </summary>
    protected static void ApplyParameterSafe(string parameterName, Action action)
    {
      try
      {
        action();
      }
      catch
      {
        throw new ValidationException(string.Format("Incorrect {0} value", parameterName));
      }
    }

    /// <summary>
    /// Has three outcomes. If the key is absent, it returns valueIfTagNotPresent. If the key is
    /// present with a null or empty value, as with a bare flag, it returns valueIfTagHasNoValue.
    /// Otherwise it parses the value with bool.Parse, which accepts "true" or "FALSE" in any case
    /// and turns "yes" into a ValidationException.
    /// </summary>
    protected static bool GetBoolParameter(CommandExecutionContext context, IEnumerable<string> names, bool valueIfTagNotPresent, bool valueIfTagHasNoValue)
    {
      string stringValue;
      var nameCollection = names.AsCollection();
      if (!context.TryGetRegularValue(nameCollection, out stringValue))
      {
        return valueIfTagNotPresent;
      }

      if (string.IsNullOrEmpty(stringValue))
      {
        return valueIfTagHasNoValue;
      }

      var result = true;
      // The error message uses the first of the given names.
      ApplyParameterSafe(nameCollection.First(), () => { result = bool.Parse(stringValue); });
      return result;
    }
  }
}
