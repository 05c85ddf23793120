using System.Linq;
using System.Threading.Tasks;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.Reporting;
using JetBrains.dotCover.Workspace.Impl.CoverageTree.Model;
using JetBrains.dotCover.Workspace.Impl.Reporting.Model.Interface.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static JetBrains.dotCover.Workspace.Impl.Reporting.Model.ReportHelpers;

namespace JetBrains.dotCover.Workspace.Impl.Reporting.Model.Json
{
  /// <summary>
  /// The Json report: the tree of the Xml report as JSON objects.
  /// <code>
  /// {"ReportType": "Json", "Kind": "Root", "CoveredStatements": 18, "TotalStatements": 20, "CoveragePercent": 90,
  ///  "Generated": ..., "MachineName": ...,
  ///  "Children": [{"Kind": "Assembly", "Name": "Sample", ..., "Children": [...]}],
  ///  "Tests": {"CoverageByTest": "NotRecorded", "Note": ..., "Names": ["SampleTests.ProgramTests.Square"]}}
  /// </code>
  /// Tests comes only with per-test info (see ReportHelpers.TestsElement).
  /// </summary>
  public class JsonReportBuilder : IJsonReportBuilder
  {
    private readonly CoverageTreeModel myModel;

    public JsonReportBuilder(CoverageTreeModel model) { myModel = model; }

    public Task BuildReport(string output, IProgressId progressId, ReportFeatures reportFeatures) => Task.Run(() =>
    {
      var root = Node(myModel.GetTree());
      root.AddFirst(new JProperty("ReportType", "Json"));
      foreach (var (name, value) in Environment(reportFeatures.IncludeEnvironmentSpecificInfo))
        root.Add(name, value);
      if (reportFeatures.PerTestInfo != null)
        root["Tests"] = new JObject { ["CoverageByTest"] = "NotRecorded", ["Note"] = PerTestNote, ["Names"] = new JArray(myModel.Tests) };
      Save(root.ToString(Formatting.Indented), output);
    });

    private static JObject Node(CoverageNode node)
    {
      var result = new JObject { ["Kind"] = node.Kind.ToString() };
      if (node.Kind != CoverageNodeKind.Root)
        result["Name"] = node.Name;
      result["CoveredStatements"] = node.CoveredStatements;
      result["TotalStatements"] = node.TotalStatements;
      result["CoveragePercent"] = node.CoveragePercent;
      if (node.Children.Count > 0)
        result["Children"] = new JArray(node.Children.Select(Node));
      return result;
    }
  }
}
