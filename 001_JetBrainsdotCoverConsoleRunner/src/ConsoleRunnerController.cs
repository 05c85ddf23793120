/*
 * Dispatches a console command line to one of a fixed set of commands. A static table pairs each
 * command name and shortcut with a processor delegate and its help text. Execute prints a banner,
 * matches the first argument against that table, and then either handles help directly or runs the
 * command's processor inside the supplied executeWithShell wrapper. Every non-help processor
 * follows the same steps: deserialize the XML file named by the second argument, trim its strings,
 * and call the matching IRunner method, returning false on any failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.dotCover.ConsoleRunner.Help;
using JetBrains.dotCover.ConsoleRunner.Logger;
using JetBrains.dotCover.ConsoleRunner.Params;
using JetBrains.dotCover.ConsoleRunner.Runner;
using JetBrains.dotCover.ShellBase;

namespace JetBrains.dotCover.ConsoleRunner
{
  public static class ConsoleRunnerController
  {
    /// <summary>
    /// Insertion order is the order in which commands are listed in the help output. Lookups take
    /// the first match, so names and shortcuts must stay unique across entries.
    /// </summary>
    private static readonly ICollection<CommandDescriptor> CommandDescriptors = new List<CommandDescriptor>();
    /// <summary>
    /// Name of the running executable without its extension, used in usage lines so they show the
    /// name the program actually has.
    /// </summary>
    private static readonly string ExecutableName = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
    private const string HelpCommand = "help";
    private const string HelpCommandShortcut = "h";

    static ConsoleRunnerController()
    {
      CommandDescriptors.Add(new CommandDescriptor(HelpCommand,  HelpCommandShortcut,        ProcessHelp,     new HelpResource("HelpCommandHelp.txt")));
      CommandDescriptors.Add(new CommandDescriptor("cover",      "c",                        ProcessCover,    new HelpResource("CoverCommandHelp.txt")));
      CommandDescriptors.Add(new CommandDescriptor("merge",      "m",                        ProcessMerge,    new HelpResource("MergeCommandHelp.txt")));
      CommandDescriptors.Add(new CommandDescriptor("report",     "r",                        ProcessReport,   new HelpResource("ReportCommandHelp.txt")));
      CommandDescriptors.Add(new CommandDescriptor("list",       "l",                        ProcessList,     new HelpResource("ListCommandHelp.txt")));
      CommandDescriptors.Add(new CommandDescriptor("delete",     "d",                        ProcessDelete,   new HelpResource("DeleteCommandHelp.txt")));
      CommandDescriptors.Add(new CommandDescriptor("analyse",    "a",                        ProcessAnalyse,  new HelpResource("AnalyseCommandHelp.txt")));
    }

    /// <summary>
    /// Without an argument, prints general usage and one line per command. With one, prints that
    /// command's full help text.
    /// </summary>
    private static bool ProcessHelp(string arg, IRunner runner, ILogger logger)
    {
      if (string.IsNullOrEmpty(arg))
      {
        logger.LogMessage(string.Format("Usage: {0} <command> <configuration file>", ExecutableName));
        logger.LogMessage(string.Format("Type '{0} {1} <command>' for help on a specific command and configuration xml format", ExecutableName, HelpCommand));
        logger.LogMessage(string.Format("Type '{0} {1} <command> <file name>' to write configuration xml example to the specified file", ExecutableName, HelpCommand));
        logger.LogMessage("\nAvailable commands:");
        foreach (var descriptor in CommandDescriptors)
        {
          logger.LogMessage(string.Format("\t{0} ({1})\t{2}",
            descriptor.Command, descriptor.CommandShortcut, descriptor.Help.ShortText));
        }
        return true;
      }

      // This match is case-sensitive, unlike the lookup in Execute, so 'help cover' and 'help c'
      // work while 'help COVER' is reported as an unknown help argument.
      var matchingDescriptor = CommandDescriptors.FirstOrDefault(d => (d.Command == arg || d.CommandShortcut == arg));
      if (matchingDescriptor == null)
      {
        logger.LogError(ErrorKind.UnknownHelpArgument, string.Format("Unknown help argument: {0}", arg));
        return false;
      }

      logger.LogMessage(matchingDescriptor.Help.FullText);
      return true;
    }

    private static bool WriteHelpToFile(string command, string fileName, ILogger logger)
    {
      var matchingDescriptor = CommandDescriptors.FirstOrDefault(d => (d.Command == command || d.CommandShortcut == command));
      if (matchingDescriptor == null)
      {
        logger.LogError(ErrorKind.UnknownHelpArgument, string.Format("Unknown help argument: {0}", command));
        return false;
      }

      if (string.IsNullOrEmpty(matchingDescriptor.Help.SampleXml))
      {
        logger.LogError(ErrorKind.CommandDoesntHaveSampleXmlConfig, string.Format("'{0}' command doesn't have sample XML configuration.", matchingDescriptor.Command));
        return false;
      }

      try
      {
        // StreamWriter creates or overwrites the file. The using block closes it before the
        // success message is logged, so the content is already flushed when the message appears.
        using (var sw = new StreamWriter(fileName))
          sw.Write(matchingDescriptor.Help.SampleXml);

        logger.LogMessage(string.Format("Sample configuration for the '{0}' command has been written to the file '{1}'.",
          matchingDescriptor.Command, fileName));
        return true;
      }
      catch (Exception e)
      {
        logger.LogError(ErrorKind.FailedToWriteHelpToFile, string.Format("Failed to write sample configuration to the file '{0}'. {1}",
          fileName, e.Message));
        return false;
      }
    }

    /// <summary>
    /// arg is the configuration file path taken from the second command-line parameter. The same
    /// read, trim and run sequence repeats in each processor below, differing only in the parameter
    /// type and the runner method.
    /// </summary>
    private static bool ProcessCover(string arg, IRunner runner, ILogger logger)
    {
      CoverageParams parameters;
      if (!ConsoleRunnerXmlUtil.ReadSource(arg, out parameters, logger))
        return false;

      parameters.UpdateStrings(TrimUtil.Trim);

      return runner.Cover(parameters, logger);
    }

    private static bool ProcessMerge(string arg, IRunner runner, ILogger logger)
    {
      MergeParams parameters;
      if (!ConsoleRunnerXmlUtil.ReadSource(arg, out parameters, logger))
        return false;

      parameters.UpdateStrings(TrimUtil.Trim);

      return runner.Merge(parameters, logger);
    }
    
    private static bool ProcessReport(string arg, IRunner runner, ILogger logger)
    {
      ReportParams parameters;
      if (!ConsoleRunnerXmlUtil.ReadSource(arg, out parameters, logger))
        return false;

      parameters.UpdateStrings(TrimUtil.Trim);

      return runner.Report(parameters, logger);
    }
    
    private static bool ProcessList(string arg, IRunner runner, ILogger logger)
    {
      ListParams parameters;
      if (!ConsoleRunnerXmlUtil.ReadSource(arg, out parameters, logger))
        return false;

      parameters.UpdateStrings(TrimUtil.Trim);

      return runner.List(parameters, logger);
    }
    
    private static bool ProcessDelete(string arg, IRunner runner, ILogger logger)
    {
      DeleteParams parameters;
      if (!ConsoleRunnerXmlUtil.ReadSource(arg, out parameters, logger))
        return false;

      parameters.UpdateStrings(TrimUtil.Trim);

      return runner.Delete(parameters, logger);
    }

    private static bool ProcessAnalyse(string arg, IRunner runner, ILogger logger)
    {
      AnalyseParams parameters;
      if (!ConsoleRunnerXmlUtil.ReadSource(arg, out parameters, logger))
        return false;

      parameters.UpdateStrings(TrimUtil.Trim);

      return runner.Analyse(parameters, logger);
    }
    
    /// <summary>
    /// Returns true only when the selected command succeeds. The steps run in a fixed order:
    /// banner, argument-count check, command lookup, parameter-presence check, and then either help
    /// or the shell-wrapped command.
    /// </summary>
    public static bool Execute([NotNull] ICommandLine commandLine, [NotNull] IRunner runner,
      [NotNull] ILogger logger, [NotNull] Action<Action> executeWithShell)
    {

      const string copyright = @"Copyright (c) {0}–{1} {2} All rights reserved.";
      var copyrightString = string.Format(copyright, ProductInfo.ProductBirthDate.Year, DateTime.Today.Year,
        CompanyInfo.NameWithIncNational);
      // The banner is printed before any validation, so it appears even when the command line is
      // rejected.
      logger.LogMessage(string.Format("Northwind dotCover Console Runner v{0}. {1}\n", Assembly.GetExecutingAssembly().GetName().Version, copyrightString));

      if (commandLine.Parameters.Length == 0)
      {
        logger.LogError(ErrorKind.ParametersNotSpecified, "Parameters were not specified.");
        return false;
      }

      // Positions are fixed: parameter 0 is the command, 1 is the configuration path or help
      // topic, and 2 is an optional output file used only by help. Any later parameters are
      // ignored.
      var command = commandLine.Parameters[0];
      var parameters = commandLine.Parameters.Length > 1 ? commandLine.Parameters[1] : null;
      var outputFile = commandLine.Parameters.Length > 2 ? commandLine.Parameters[2] : null;

      // The lookup ignores case, so 'COVER', 'Cover' and 'C' all select the cover command.
      var commandDescriptor = CommandDescriptors.FirstOrDefault(d => (string.Equals(d.Command, command, StringComparison.OrdinalIgnoreCase) || 
                                        string.Equals(d.CommandShortcut, command, StringComparison.OrdinalIgnoreCase)));
      if (commandDescriptor == null)
      {
        logger.LogError(ErrorKind.UnknownCommand, string.Format("Unknown command: '{0}'.", command));
        return false;
      }

      // Only help may run without a second parameter, in which case 'help' alone prints general
      // usage.
      if (parameters == null && commandDescriptor.Command != HelpCommand)
      {
        logger.LogError(ErrorKind.CommandParametersNotSpecified, "Command parameters were not specified.");
        return false;
      }

      // Because the check compares the descriptor's Command and not the typed text, 'HELP' and 'H'
      // also take this branch. Help always runs outside executeWithShell.
      if (commandDescriptor.Command == HelpCommand)
      {
        if (string.IsNullOrEmpty(outputFile))
          return commandDescriptor.Processor(parameters, runner, logger);
        
        // For example, 'help cover sample.xml' writes the cover sample to sample.xml instead of
        // printing help. outputFile exists only when there are three parameters, so parameters is
        // not null here.
        return WriteHelpToFile(parameters, outputFile, logger);
      }

      // The result is captured through the closure. If executeWithShell never invokes the action,
      // false is returned.
      var result = false;
      executeWithShell(() =>
      {
        result = commandDescriptor.Processor(parameters, runner, logger);
      });

      return result;
    }

    /// <summary>
    /// Runs the command synchronously with no wrapper, by invoking the action directly.
    /// </summary>
    public static bool Execute(ICommandLine commandLine, IRunner runner, ILogger logger)=>
      Execute(commandLine, runner, logger, action => action());

    /// <summary>
    /// Immutable pairing of a command's long name, one-letter shortcut, processor and help.
    /// Processor receives the second command-line parameter, the runner and the logger.
    /// </summary>
    private class CommandDescriptor
    {
      public readonly string Command;
      public readonly string CommandShortcut;
      public readonly HelpResource Help;
      public readonly Func<string, IRunner, ILogger, bool> Processor;

      public CommandDescriptor(string command, string commandShortcut,
        Func<string, IRunner, ILogger, bool> processor, HelpResource help)
      {
        Command = command;
        CommandShortcut = commandShortcut;
        Processor = processor;
        Help = help;
      }
    }
  }
}
