/*
 * Lists the command descriptors the console runner can run. Command lookup takes the first entry
 * whose Name or ShortName matches the command word, case-insensitively. So the order of this array
 * decides which descriptor wins if two ever share a name.
 */
using System.Collections.Generic;
using JetBrains.dotCover.ConsoleRunner.Commands;
using JetBrains.dotCover.ConsoleRunner.Impl.Commands.Analyse;
using JetBrains.dotCover.ConsoleRunner.Impl.Commands.Cover;
using JetBrains.dotCover.ConsoleRunner.Impl.Commands.Delete;
using JetBrains.dotCover.ConsoleRunner.Impl.Commands.Help;
using JetBrains.dotCover.ConsoleRunner.Impl.Commands.List;
using JetBrains.dotCover.ConsoleRunner.Impl.Commands.Merge;
using JetBrains.dotCover.ConsoleRunner.Impl.Commands.Report;
using JetBrains.dotCover.ConsoleRunner.Impl.Commands.Version;
using JetBrains.dotCover.ConsoleRunner.Impl.Commands.Zip;

namespace JetBrains.dotCover.ConsoleRunner.Impl
{
  /// <summary>
  /// Each entry is a descriptor's static Instance. The array therefore holds shared singletons and
  /// is built once, when this class is first used.
  /// </summary>
  internal static class AvailableCommandsHolder
  {
    /// <summary>
    /// Gets the commands available in the application.
    /// </summary>
    public static readonly IEnumerable<ICommandDescriptor> AvailableCommands = new ICommandDescriptor[]
    {
      HelpCommandDescriptor.Instance,
      CoverCommandDescriptor.Instance,
      MergeCommandDescriptor.Instance,
      ReportCommandDescriptor.Instance,
      ListCommandDescriptor.Instance,
      DeleteCommandDescriptor.Instance,
      AnalyseCommandDescriptor.Instance,
      ZipCommandDescriptor.Instance,
      VersionCommandDescriptor.Instance, 
    };
  }
}
