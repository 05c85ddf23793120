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
  /// The NDependXml report: coverage per method in the NCover form that NDepend imports.
  /// <code>
  /// &lt;coverage profilerVersion="dotCover" Generated MachineName&gt;
  ///   &lt;module name="Sample" assembly="Sample"&gt;
  ///     &lt;method name="Describe(int)" class="Sample.Program" CoveredStatements="4" TotalStatements="5" CoveragePercent="80"&gt;
  ///       &lt;seqpnt visitcount="1" line="22" column="5" document="/abs/Program.cs"/&gt;
  /// </code>
  /// With per-test info, &lt;Tests&gt; ends the report (see ReportHelpers.TestsElement).
  /// </summary>
  public class NDependReportBuilder : INDependReportBuilder
  {
    private readonly CoverageTreeModel myModel;

    public NDependReportBuilder(CoverageTreeModel model) { myModel = model; }

    public Task BuildReport(string output, IProgressId progressId, ReportFeatures reportFeatures) => Task.Run(() =>
      Save(new XElement("coverage", new XAttribute("profilerVersion", "dotCover"),
        EnvironmentAttributes(reportFeatures.IncludeEnvironmentSpecificInfo),
        myModel.GetTree().Children.Select(assembly => new XElement("module", new XAttribute("name", assembly.Name),
          new XAttribute("assembly", assembly.Name),
          assembly.Descendants().Where(n => n.Kind == CoverageNodeKind.Method).Select(method => new XElement("method",
            new XAttribute("name", method.Name), new XAttribute("class", method.Parent.QualifiedName), Counts(method),
            method.Statements.Select(s => new XElement("seqpnt", new XAttribute("visitcount", s.Hits), new XAttribute("line", s.Line),
              new XAttribute("column", s.Column), new XAttribute("document", method.File))))))),
        TestsElement(myModel, reportFeatures)), output));
  }
}
