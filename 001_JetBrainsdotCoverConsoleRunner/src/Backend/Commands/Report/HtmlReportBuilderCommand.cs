/*
 * Report command for the "Html" type, with "html" as its default extension. It resolves the HTML
 * report builder from the snapshot's container and writes the report to the given file.
 */
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Workspace.Contract.Reporting;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Report
{
  internal class HtmlReportBuilderCommand : IReportBuilderCommand
  {
    public string ReportType => "Html";

    public string DefaultExtension => "html";

    /// <summary>
    /// Nothing is read from the bag; this report type has no extra options.
    /// </summary>
    public void ConsumeParameters(CommandExecutionContext context, IParametersBag bag)
    {
    }

    public void Execute(ILightContainer snapshotContainer, FileSystemPath fileName, bool includeEnvironmentSpecificInfo)
    {
      var htmlReportBuilder = snapshotContainer.GetComponent<IHtmlReportBuilder>();

      // Builds the report with the default web proxy settings and discards progress.
      htmlReportBuilder.BuildReport(
        fileName.FullPath,
        includeEnvironmentSpecificInfo,
        CustomWebProxySettings.Default,
        NullProgressId.Instance);
    }
  }
}
