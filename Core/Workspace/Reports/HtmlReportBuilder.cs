using System.Net;
using System.Text;
using System.Threading.Tasks;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Impl.CoverageTree.Model;
using JetBrains.dotCover.Workspace.Impl.Reporting.Model.Interface.Html;
using static JetBrains.dotCover.Workspace.Impl.Reporting.Model.ReportHelpers;

namespace JetBrains.dotCover.Workspace.Impl.Reporting.Model.Html
{
  /// <summary>
  /// The Html report: one self-contained page with the totals and a table of the coverage tree,
  /// one row per node (indented by depth): name, covered and total statements, percentage and a bar.
  /// The page holds no source code, so sources search paths and source servers are not used.
  /// </summary>
  public class HtmlReportBuilder : IHtmlReportBuilder
  {
    private const string Style = "body{font-family:sans-serif}table{border-collapse:collapse}td,th{padding:2px 8px;text-align:right}" +
                                 "td:first-child,th:first-child{text-align:left}.bar{width:100px;background:#e55}.bar div{height:10px;background:#5b5}";

    private readonly CoverageTreeModel myModel;

    public HtmlReportBuilder(CoverageTreeModel model) { myModel = model; }

    public Task BuildReport(string output, bool includeEnvironmentSpecificInfo, bool allowSourceServersAccess,
      string[] sourcesSearchPaths, CustomWebProxySettings proxySettings, IProgressId progressId) => Task.Run(() =>
    {
      var tree = myModel.GetTree();
      var page = new StringBuilder("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>Coverage report</title>")
        .Append($"<style>{Style}</style></head><body>\n<h1>Coverage report</h1>\n")
        .Append($"<p>{tree.CoveredStatements} of {tree.TotalStatements} statements covered ({tree.CoveragePercent}%)</p>\n");
      foreach (var (name, value) in Environment(includeEnvironmentSpecificInfo))
        page.Append($"<p>{name}: {WebUtility.HtmlEncode(value)}</p>\n");
      page.Append("<table>\n<tr><th>Name</th><th>Covered</th><th>Total</th><th>%</th><th></th></tr>\n");
      void Row(CoverageNode node, int depth)
      {
        page.Append($"<tr class=\"{node.Kind}\"><td style=\"padding-left:{depth * 16 + 8}px\">{WebUtility.HtmlEncode(node.Name)}</td>")
          .Append($"<td>{node.CoveredStatements}</td><td>{node.TotalStatements}</td><td>{node.CoveragePercent}</td>")
          .Append($"<td><div class=\"bar\"><div style=\"width:{node.CoveragePercent}%\"></div></div></td></tr>\n");
        node.Children.ForEach(c => Row(c, depth + 1));
      }
      tree.Children.ForEach(c => Row(c, 0));
      Save(page.Append("</table>\n</body></html>\n").ToString(), output);
    });
  }
}
