/*
 * Writes the SummaryXml report on a thread-pool task: a single Root element with ReportType, the
 * whole tree's covered, total and percent counts, and Generated and MachineName when environment
 * info is included. The progress id and the per-test info are not used, so this report never has a
 * Tests element.
 */
using System.Threading.Tasks;
using System.Xml.Linq;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.Reporting;
using JetBrains.dotCover.Workspace.Impl.CoverageTree.Model;
using static JetBrains.dotCover.Workspace.Impl.Reporting.Model.ReportHelpers;

namespace JetBrains.dotCover.Workspace.Impl.Reporting.Model
{
  /// <summary>
  /// The SummaryXml report: the totals only.
  /// <code>
  /// &lt;Root ReportType="SummaryXml" CoveredStatements="18" TotalStatements="20" CoveragePercent="90" Generated MachineName/&gt;
  /// </code>
  /// </summary>
  public class SummaryXmlReportBuilder : ISummaryXmlReportBuilder
  {
    private readonly CoverageTreeModel myModel;

    public SummaryXmlReportBuilder(CoverageTreeModel model) { myModel = model; }

    /// <summary>
    /// The tree is read only when the task runs, and Save wraps the element in an XDocument written
    /// to output.
    /// </summary>
    public Task BuildReport(string output, IProgressId progressId, ReportFeatures reportFeatures) => Task.Run(() =>
      Save(new XElement("Root", new XAttribute("ReportType", "SummaryXml"), Counts(myModel.GetTree()),
        EnvironmentAttributes(reportFeatures.IncludeEnvironmentSpecificInfo)), output));
  }
}
