using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.dotCover.ConsoleRunner.Commands;
using JetBrains.dotCover.ConsoleRunner.Impl.Parameters;
using JetBrains.dotCover.ConsoleRunner.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Impl
{
  internal static class CommandLineArgumentsProcessor
  {
    /// <summary>
    /// Processes the command line arguments to determine a command to execute and the parameters.
    /// </summary>
    /// <param name="commandLine">Command line.</param>
    /// <param name="availableCommands">All available commands.</param>
    /// <param name="commandToExecute">Command to execute.</param>
    /// <param name="parametersBag">Parameters bag with command line data.</param>
    /// <param name="preprocessor">Controls post-processing of the parameters bag.</param>
    /// <exception cref="ValidationException">Validation failure exception</exception>
    public static void ProcessArguments(
      [NotNull] ICommandLine commandLine,
      [NotNull] IEnumerable<ICommandDescriptor> availableCommands,
      out ICommandDescriptor commandToExecute,
      out IParametersBag parametersBag,
      [CanBeNull] Action<IParametersBag> preprocessor = null)
    {
      if (commandLine == null)
        throw new ArgumentNullException("commandLine");
      if (availableCommands == null)
        throw new ArgumentNullException("availableCommands");

      // Named options go into the "cmd" bag before the preprocessor runs. Unnamed arguments are
      // added later, and only for keys that are still missing, so an explicit option always
      // overrides a positional one.
      parametersBag = new ParametersBag();
      IEditableParametersBag commandLineBag = parametersBag.GetEditableBag("cmd");
      foreach (string key in commandLine.Keys)
      {
        // Empty entries are kept, so an option given with no value is still recorded as present.
        commandLineBag.SetValue(key, commandLine.GetKeyValue(key, /* keepEmptyEntries */ true));
      }

      // The preprocessor runs before the command is validated, so it sees the named options even
      // when the command name later turns out to be missing or unknown.
      if (preprocessor != null)
        preprocessor(parametersBag);

      if (commandLine.Parameters.Length == 0)
        throw new ValidationException("Command is not specified");

      string commandName = /* first parameter is the command name */ commandLine.Parameters[0];
      commandToExecute = availableCommands.FirstOrDefault(c => c.NameEquals(commandName));
      if (commandToExecute == null)
        throw new ValidationException("Unknown command: " + commandName);

      /* Command found, processing additional parameters if command supports them */
      int argumentsNumber = commandLine.Parameters.Length - 1; // Skipping command name.
      if (argumentsNumber > 0)
      {
        // The descriptor decides how many positional arguments it accepts. XML-configurable
        // commands accept exactly one, which is the config file path.
        if (!commandToExecute.AcceptsSimplifiedArguments(argumentsNumber))
          throw new ValidationException(string.Format("Command '{0}' doesn't support {1} unnamed argument{2}",
            commandToExecute.Name, argumentsNumber, argumentsNumber == 1 ? "" : "s"));

        string[] simplifiedArgumentNames = commandToExecute.GetSimplifiedArgumentNames(argumentsNumber);
        string[] rawArguments = commandLine.Parameters.Skip(1).ToArray();

        // Positional arguments map by index to the names the descriptor returns. For example,
        // "analyse cfg.xml" stores "cfg.xml" under the descriptor's XML argument name.
        for (int i = 0; i < argumentsNumber; i++)
        {
          /* Adding values only for parameters which were not specified explicitly */
          if (!parametersBag.ContainsKey(simplifiedArgumentNames[i]))
            commandLineBag.SetValue(simplifiedArgumentNames[i], rawArguments[i]);
        }
      }
    }
  }
}
