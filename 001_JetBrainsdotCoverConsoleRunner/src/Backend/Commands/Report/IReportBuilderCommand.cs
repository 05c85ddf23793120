/*
 * Contract for one report format, identified by ReportType and DefaultExtension: ConsumeParameters
 * reads options from a parameter bag, and Execute writes a report for a snapshot container to a
 * file path.
 */
#region Using Directives

using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.Util;

#endregion

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Report
{
  internal interface IReportBuilderCommand
  {
    string ReportType { get; }
    string DefaultExtension { get; }

    void ConsumeParameters(CommandExecutionContext context, IParametersBag bag);
    void Execute(ILightContainer snapshotContainer, FileSystemPath fileName, bool includeEnvironmentSpecificInfo);
  }
}
