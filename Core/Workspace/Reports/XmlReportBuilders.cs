using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.Reporting;
using JetBrains.dotCover.Workspace.Impl.CoverageTree.Model;
using JetBrains.dotCover.Workspace.Impl.Reporting.Model.Interface.Xml;
using static JetBrains.dotCover.Workspace.Impl.Reporting.Model.ReportHelpers;

namespace JetBrains.dotCover.Workspace.Impl.Reporting.Model.Xml
{
  /// <summary>
  /// The Xml report: the coverage tree, each node with its covered and total statements and their
  /// percentage (rounded down).
  /// <code>
  /// &lt;Root ReportType="Xml" CoveredStatements="18" TotalStatements="20" CoveragePercent="90" Generated MachineName&gt;
  ///   &lt;Assembly Name="Sample" ...&gt;&lt;Namespace Name="Sample" ...&gt;&lt;Type Name="Program" ...&gt;
  ///     &lt;Method Name="Main(string[])" CoveredStatements="7" TotalStatements="7" CoveragePercent="100"/&gt;
  /// </code>
  /// DetailedXml adds &lt;FileIndices&gt;&lt;File Index="1" Name="/abs/Program.cs"/&gt; and, in each method,
  /// &lt;Statement FileIndex="1" Line="13" Column="5" Covered="True"/&gt;. TeamCityXml is DetailedXml
  /// with &lt;Statistics&gt;&lt;Statistic Key Value/&gt;, under the keys a TeamCity build reads:
  /// CodeCoverageAbs{C,M,S}Covered, CodeCoverageAbs{C,M,S}Total and the percentages CodeCoverage{C,M,S},
  /// for classes, methods and statements (a class or method is covered when one of its statements is).
  /// Generated and MachineName are the machine-specific info. With per-test info, &lt;Tests&gt; ends the
  /// report (see ReportHelpers.TestsElement).
  /// </summary>
  public abstract class XmlTreeReportBuilderBase
  {
    private readonly CoverageTreeModel myModel;
    private readonly string myReportType;
    private readonly bool myDetailed;
    private readonly bool myStatistics;

    protected XmlTreeReportBuilderBase(CoverageTreeModel model, string reportType, bool detailed, bool statistics)
    {
      myModel = model;
      myReportType = reportType;
      myDetailed = detailed;
      myStatistics = statistics;
    }

    public Task BuildReport(string output, IProgressId progressId, ReportFeatures reportFeatures) => Task.Run(() =>
    {
      var tree = myModel.GetTree();
      var files = tree.Descendants().Where(n => n.File != null).Select(n => n.File).Distinct().OrderBy(f => f)
        .Select((f, i) => (File: f, Index: i + 1)).ToDictionary(f => f.File, f => f.Index);
      XElement Node(CoverageNode node) => new XElement(node.Kind.ToString(), new XAttribute("Name", node.Name), Counts(node),
        myDetailed ? node.Statements.Select(s => new XElement("Statement", new XAttribute("FileIndex", files[node.File]),
          new XAttribute("Line", s.Line), new XAttribute("Column", s.Column), new XAttribute("Covered", s.Hits > 0))) : null,
        node.Children.Select(Node));
      Save(new XElement("Root", new XAttribute("ReportType", myReportType), Counts(tree),
        EnvironmentAttributes(reportFeatures.IncludeEnvironmentSpecificInfo),
        myStatistics ? Statistics(tree) : null,
        myDetailed ? new XElement("FileIndices", files.Select(f => new XElement("File", new XAttribute("Index", f.Value),
          new XAttribute("Name", f.Key)))) : null,
        tree.Children.Select(Node), TestsElement(myModel, reportFeatures)), output);
    });

    private static XElement Statistics(CoverageNode tree)
    {
      XElement Statistic(string key, int value) => new XElement("Statistic", new XAttribute("Key", key), new XAttribute("Value", value));
      var result = new XElement("Statistics");
      foreach (var (letter, kind) in new[] { ("C", CoverageNodeKind.Type), ("M", CoverageNodeKind.Method) })
      {
        var nodes = tree.Descendants().Where(n => n.Kind == kind).ToList();
        var covered = nodes.Count(n => n.CoveredStatements > 0);
        result.Add(Statistic($"CodeCoverageAbs{letter}Covered", covered), Statistic($"CodeCoverageAbs{letter}Total", nodes.Count),
          Statistic("CodeCoverage" + letter, Percent(covered, nodes.Count)));
      }
      result.Add(Statistic("CodeCoverageAbsSCovered", tree.CoveredStatements), Statistic("CodeCoverageAbsSTotal", tree.TotalStatements),
        Statistic("CodeCoverageS", tree.CoveragePercent));
      return result;
    }
  }

  public class XmlReportBuilder : XmlTreeReportBuilderBase, IXmlReportBuilder
  {
    public XmlReportBuilder(CoverageTreeModel model) : base(model, "Xml", false, false) { }
  }

  public class DetailedXmlReportBuilder : XmlTreeReportBuilderBase, IDetailedXmlReportBuilder
  {
    public DetailedXmlReportBuilder(CoverageTreeModel model) : base(model, "DetailedXml", true, false) { }
  }

  public class TeamCityReportBuilder : XmlTreeReportBuilderBase, ITeamCityReportBuilder
  {
    public TeamCityReportBuilder(CoverageTreeModel model) : base(model, "TeamCityXml", true, true) { }
  }
}
