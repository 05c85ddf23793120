/*
 * Turns the command line, and an optional XML configuration file, into the chosen command and a
 * ParametersBag. The first positional argument picks the command, and keyed arguments enter the
 * bag with CommandLine origin. For commands that support XML, the second positional argument is
 * read as a configuration file, and each of its top-level elements adds or extends an entry.
 * Values from the command line win over XML values of the same name. Any remaining positional
 * arguments are kept in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JetBrains.Application.Hosting;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover;
using JetBrains.Util;
using System.Xml;

namespace JetBrains.dotCover.ConsoleRunner.Backend
{
  internal static class ConfigurationParser
  {
    public static void Parse(ICommandLine commandLine, PathConverter pathConverter, 
                             IEnumerable<IConsoleCommand> availableCommands,
                             IEnumerable<IXmlParametersConverter> xmlConverters,
                             out IConsoleCommand command, out ParametersBag parametersBag)
    {
      parametersBag = new ParametersBag();

      if (commandLine.NonKeyedParameters.Count == 0)
      {
        throw new ValidationException("Command is not specified");
      }

      var commandName = commandLine.NonKeyedParameters[0];
      // If more than one command claims the name, SingleOrDefault throws rather than choosing one.
      command = availableCommands.SingleOrDefault(cmd => cmd.CanHandle(commandName));
      if (command == null)
      {
        throw new ValidationException(string.Format("Unknown command: {0}", commandName));
      }

      foreach (var key in commandLine.Keys)
      {
        parametersBag.SetValue(key, commandLine.TryGetKeyValue(key), ParameterOrigin.CommandLine);
      }

      if (command.SupportsXmlConfiguration && commandLine.NonKeyedParameters.Count > 1)
      {
        var configurationFile = commandLine.NonKeyedParameters[1];
        // Any failure while reading the file is wrapped in a single ValidationException that keeps
        // the inner exception. This includes the ValidationExceptions raised inside
        // ParseXmlParameters.
        try
        {
          ParseXmlParameters(configurationFile, parametersBag, pathConverter, xmlConverters);
        }
        catch (Exception e)
        {
          throw new ValidationException("Failed to parse xml parameters", e);
        }
      }

      // Positional arguments already consumed are skipped. With XML support, "analyze cfg.xml x"
      // leaves ["x"]. Without it, "cmd a b" leaves ["a", "b"]. With XML support and no
      // configuration file, nothing is left.
      parametersBag.NonKeyedValues.AddRange(commandLine.NonKeyedParameters
                                                       .Skip(command.SupportsXmlConfiguration ? 2 : 1));
    }

    private static void ParseXmlParameters(string configurationFile, ParametersBag parametersBag,
                                           PathConverter pathConverter, 
                                           IEnumerable<IXmlParametersConverter> xmlConverters)
    {      
      if (!File.Exists(configurationFile))
      {
        throw new ValidationException("Configuration file is not found");
      }

      // A bare file name such as "cfg.xml" has an empty directory, so the current directory is
      // handed to the path converter instead.
      var configurationFileDirectory = Path.GetDirectoryName(configurationFile);
      if (string.IsNullOrEmpty(configurationFileDirectory))
      {
        configurationFileDirectory = Directory.GetCurrentDirectory();
      }

      pathConverter.SetXmlFileDirectory(configurationFileDirectory);

      // The converters are materialized once, so the lookup for each node does not enumerate the
      // source again.
      xmlConverters = xmlConverters.ToArray();

      var xmlDocument = new XmlDocument();
      // With no resolver, loading fetches no external resources such as DTDs or external entities.
      xmlDocument.XmlResolver = null;
      xmlDocument.Load(configurationFile);
      
      var root = xmlDocument.DocumentElement;
      if (root == null)
      {
        throw new ValidationException("Incorrect configuration file format");
      }

      string existingParameter;
      ParameterOrigin existingParameterOrigin;
      foreach (XmlNode node in root.ChildNodes)
      {
        if (node.NodeType != XmlNodeType.Element)
        {
          continue;
        }

        // An existing entry with Xml origin comes from an earlier element of the same name. It
        // does not skip the node; the new value is combined with it below.
        if (parametersBag.TryGetValue(node.Name, out existingParameter, out existingParameterOrigin)
            && existingParameterOrigin != ParameterOrigin.Xml)
        {
          // a value given on the command line takes precedence over the config
          continue;
        }

        // The first converter with a target name matching the element name, ignoring case, is
        // used. Elements with no converter keep their trimmed inner text.
        var converter = xmlConverters.FirstOrDefault(x => x.TargetNodeNames.Any(
          targetName => string.Equals(targetName, node.Name, System.StringComparison.InvariantCultureIgnoreCase)
        ));

        var value = converter != null ? converter.Convert(node) : node.InnerText.Trim();
        // TryGetValue leaves existingParameter null for a new key. Repeated elements such as
        // "<Filters>A</Filters><Filters>B</Filters>" become "A;B", including names that differ
        // only in case.
        if (existingParameter != null)
        {
          value = existingParameter + ";" + value;
        }

        parametersBag.SetValue(node.Name, value, ParameterOrigin.Xml);
      }
    }
  }
}
