/*
 * Writes the running assembly's version to an XML file. The output directory is created first, and
 * a failure there becomes a command error; then a VersionInfo is serialized to the file.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using JetBrains.dotCover.ConsoleRunner.Commands;
using JetBrains.dotCover.ConsoleRunner.Parameters;
using JetBrains.dotCover.ConsoleRunner.Util;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Version
{
  internal class VersionCommand : IValidatedCommand
  {
    private readonly string myOutputFile;

    public VersionCommand(string outputFile)
    {
      myOutputFile = outputFile;
    }

    public void Execute()
    {
      FileNameUtil.EnsureDirectoryExists(
        myOutputFile,
        (e, directoryName) => { throw new CommandExecutionException(string.Format("'version' command failed to create output file directory '{0}'", directoryName), e); });

      try
      {
        // Any failure while building or writing the version info is rethrown as a command
        // execution error, with the original as its inner exception.
        var versionInfo = new VersionInfo { Version = Assembly.GetExecutingAssembly().GetName().Version.ToString() };
        ConsoleRunnerXmlUtil.WriteEntity(myOutputFile, versionInfo);
        Logger.LogMessage("Version info has been successfully written to the file '{0}'", myOutputFile);
      }
      catch (Exception e)
      {
        throw new CommandExecutionException("Failed to write version to file", e);
      }
    }
  }

  /// <summary>
  /// The type is public with settable members because XmlSerializer only handles public types and
  /// properties.
  /// </summary>
  [XmlType]
  public class VersionInfo
  {
    [XmlElement]
    public string Version { get; set; }
  }
}
