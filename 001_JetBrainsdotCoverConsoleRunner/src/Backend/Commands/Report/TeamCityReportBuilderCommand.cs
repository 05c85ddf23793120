/*
 * Report command for the "TeamCityXml" type, with "xml" as its default extension. It resolves the
 * TeamCity report builder from the snapshot's container and writes the report to the given file.
 */
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Workspace.Contract.Reporting;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Report
{
  internal class TeamCityReportBuilderCommand : IReportBuilderCommand
  {
    public string ReportType => "TeamCityXml";

    public string DefaultExtension => "xml";

    /// <summary>
    /// Nothing is read from the bag; this report type has no extra options.
    /// </summary>
    public void ConsumeParameters(CommandExecutionContext context, IParametersBag bag)
    {
    }

    public void Execute(
      ILightContainer snapshotContainer,
      FileSystemPath fileName,
      bool includeEnvironmentSpecificInfo)
    {
      var teamCityXmlReportBuilder = snapshotContainer.GetComponent<ITeamCityReportBuilder>();
      // Progress is discarded through the null progress id.
      teamCityXmlReportBuilder.BuildReport(
        fileName.FullPath,
        includeEnvironmentSpecificInfo,
        NullProgressId.Instance);
    }
  }
}
