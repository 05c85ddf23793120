/*
 * Prints help for the command line. With no command name, it lists every available command with
 * its short help. With a name, it looks the command up and prints its full help, or writes the
 * command's sample XML configuration to the output file when a file is given and a sample exists.
 * An unknown name fails with CommandExecutionException.
 */
using System;
using System.IO;
using JetBrains.dotCover.ConsoleRunner.Commands;
using JetBrains.Annotations;
using System.Linq;
using System.Text;


namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Help
{
  internal class HelpCommand : IValidatedCommand
  {
    private const int MinNameLengthWithoutPadding = 4;

    private readonly string myCommandName;
    private readonly ICommandExecutionContext myContext;
    private readonly string myOutputFile;

    public HelpCommand(ICommandExecutionContext context, string commandName, string outputFile)
    {
      myContext = context;
      myCommandName = commandName;
      myOutputFile = outputFile;
    }

    #region IValidatedCommand Members

    public void Execute()
    {
      if (string.IsNullOrEmpty(myCommandName))
      {
        var sb = new StringBuilder();
        sb.Append("Usage: dotCover <command> [parameters]\n");
        sb.Append("Type 'dotCover help <command>' for help on a specific command\n");
        sb.Append("\nAvailable commands:\n");
        foreach (var availableCommand in myContext.AvailableCommands)
        {
          // Names shorter than four characters, such as a three-letter name, get one extra space
          // before the tab so the short-help column lines up with longer names.
          string space = availableCommand.Name.Length < MinNameLengthWithoutPadding ? " " : string.Empty;
          sb.AppendFormat("\t{0} ({1}){2}\t{3}\n",
                                     availableCommand.Name,
                                     availableCommand.ShortName,
                                     space,
                                     availableCommand.Help.ShortText);
        }
        Console.WriteLine(sb.ToString());
        return;
      }

      ICommandDescriptor commandDescriptor =
        myContext.AvailableCommands.FirstOrDefault(d => d.NameEquals(myCommandName));
      if (commandDescriptor == null)
      {
        throw new CommandExecutionException(string.Format("Unknown help command: {0}", myCommandName));
      }

      if (string.IsNullOrEmpty(myOutputFile))
      {
        Console.WriteLine(commandDescriptor.Help.FullText);
        return;
      }

      // An output file was asked for but the command has no sample, so the full help is printed
      // instead and no file is written.
      if (string.IsNullOrEmpty(commandDescriptor.Help.SampleXml))
      {
        Console.WriteLine("'{0}' command doesn't require XML configuration file", commandDescriptor.Name);
        Console.WriteLine("See command details below:\n");
        Console.WriteLine(commandDescriptor.Help.FullText);
        return;
      }
      // The handler rethrows any directory creation failure, so WriteHelpToFile runs only once the
      // directory exists.
      FileNameUtil.EnsureDirectoryExists(myOutputFile, (e, directoryName) =>
                                                               {
                                                                 throw new CommandExecutionException(
                                                                   string.Format(
                                                                     "'help' command failed to create output directory '{0}'",
                                                                     directoryName), e);
                                                               });
      WriteHelpToFile(commandDescriptor, myOutputFile);
    }

    #endregion

    /// <summary>
    /// StreamWriter creates the file or overwrites an existing one. Any write error is wrapped with
    /// the file name and the original message.
    /// </summary>
    private static void WriteHelpToFile([NotNull] ICommandDescriptor commandDescriptor, [NotNull] string fileName)
    {
      if (commandDescriptor == null)
      {
        throw new ArgumentNullException("commandDescriptor");
      }
      if (fileName == null)
      {
        throw new ArgumentNullException("fileName");
      }
      try
      {
        using (var writer = new StreamWriter(fileName))
        {
          writer.Write(commandDescriptor.Help.SampleXml);
        }
        Console.WriteLine(@"Sample configuration for the '{0}' command has been written to the file '{1}'.",
                          commandDescriptor.Name, fileName);
      }
      catch (Exception e)
      {
        throw new CommandExecutionException(
          string.Format("Failed to write sample configuration to the file '{0}'. {1}", fileName,
                        e.Message), e);
      }
    }
  }
}
