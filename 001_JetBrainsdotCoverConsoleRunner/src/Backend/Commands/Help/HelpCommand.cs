/*
 * Prints help text for the console runner or writes a command's sample XML configuration to a
 * file. With no command name, Execute prints a usage summary. The summary lists every command
 * supported on the current platform, followed by the additional topics. A name that matches a
 * topic prints that topic. Otherwise the name must be a known, platform-supported command, and its
 * full help is printed. If OutputXmlConfigFile is given, the command's sample XML is written to
 * that file instead. Commands with no sample XML fall back to printing their help with a note.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using JetBrains.Collections;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Help
{
    internal class HelpCommand : IConsoleCommand
    {
        private readonly CommandExecutionContext myContext;
        private readonly IParameter<string> myCommandName;
        private readonly IParameter<FileSystemPath> myOutputXmlConfigFile;

        /// <summary>
        /// Keys are lower-case because the lookup lowercases the user's input, so "ExitCodes" and
        /// "exitcodes" both find the same topic.
        /// </summary>
        private readonly IDictionary<string, IHelpResource> myAdditionalTopics = new Dictionary<string, IHelpResource>()
        {
            { "internal", new HelpResource("InternalHelp.txt") },
            { "exitcodes", new HelpResource("ExitCodesHelp.txt") }
        };

        public HelpCommand([NotNull] CommandExecutionContext context, [NotNull] IParametersBag bag)
        {
            myContext = context;
            myCommandName = new CommandNameParameter(bag);
            myOutputXmlConfigFile = new NonKeyedPathParameter("OutputXmlConfigFile", bag, context.PathConverter);
            if (myOutputXmlConfigFile.HasValue)
            {
                // The directory is created here even when Execute later prints to the console, for
                // example when no command name is given.
                myOutputXmlConfigFile.EnsureDirectoryExists();
            }
        }

        public void Execute()
        {
            if (!myCommandName.HasValue)
            {
                var usage = new StringBuilder();
                usage.Append("Usage: dotCover <command> [parameters]\n");
                usage.Append("Type 'dotCover help <command>' for help on a specific command\n");
                usage.Append("\nAvailable commands:\n");

                // Commands unsupported on the running platform are hidden from the list, matching
                // the platform check applied when a single command's help is requested.
                foreach (var commandFactory in CommandsRegistry.CommandFactories.Where(f => f.IsSupportedForPlatform(PlatformUtil.RuntimePlatform)))
                {
                    // Pads the name column to 28 characters so the short texts line up; for
                    // example "\tdelete (d)" is 11 characters and gets 17 spaces.
                    usage.Append(("\t" + commandFactory.Name + " (" + commandFactory.ShortName + ")").PadRight(28));
                    usage.AppendLine(commandFactory.Help.ShortText);
                }

                usage.Append("\nAdditional help topics:\n");

                foreach (var (key, value) in myAdditionalTopics)
                {
                    usage.Append(("\t" + key).PadRight(28));
                    usage.AppendLine(value.ShortText);
                }

                myContext.MessageWriter.WriteDirectMessage(usage.ToString());
            }
            else if (myAdditionalTopics.TryGetValue(myCommandName.Value.ToLower(), out var helpResource))
            {
                myContext.MessageWriter.WriteDirectMessage(helpResource.FullText);
            }
            else
            {
                var commandFactory = CommandsRegistry.TryGetCommandFactory(myCommandName.Value);

                if (commandFactory == null)
                {
                    throw new ValidationException("Unknown help command '" + myCommandName.Value + "'");
                }

                if (!commandFactory.IsSupportedForPlatform(PlatformUtil.RuntimePlatform))
                {
                    throw new PlatformUnsupportedCommandException(myCommandName.Value);
                }

                if (!myOutputXmlConfigFile.HasValue)
                {
                    myContext.MessageWriter.WriteDirectMessage(commandFactory.Help.FullText);
                }
                else if (string.IsNullOrEmpty(commandFactory.Help.SampleXml))
                {
                    myContext.MessageWriter.WriteDirectMessage(
                        "The '" + myCommandName.Value + "' command doesn't require XML configuration file");
                    myContext.MessageWriter.WriteDirectMessage("See command details below:\n");
                    myContext.MessageWriter.WriteDirectMessage(commandFactory.Help.FullText);
                }
                else
                {
                    WriteHelpToFile(commandFactory, myOutputXmlConfigFile.Value, myContext.MessageWriter);
                }
            }
        }

        /// <summary>
        /// Writes the factory's sample XML to the given path and confirms on the message writer.
        /// Any failure, including an error opening the file, is rethrown as a
        /// CommandExecutionException that carries the original message.
        /// </summary>
        private static void WriteHelpToFile([NotNull] IConsoleCommandFactory commandFactory, FileSystemPath fileName, [NotNull] IMessageWriter messageWriter)
        {
            try
            {
                // This StreamWriter constructor overwrites an existing file at the path rather
                // than appending to it.
                using (var writer = new StreamWriter(fileName.FullPath))
                {
                    writer.Write(commandFactory.Help.SampleXml);
                }

                messageWriter.WriteDirectMessage("Sample configuration for the '{0}' command has been written to the file '{1}'.", commandFactory.Name, fileName);
            }
            catch (Exception exception)
            {
                throw new CommandExecutionException($"Failed to write sample configuration to the file '{fileName}'. {exception.Message}", exception);
            }
        }
    }
}
