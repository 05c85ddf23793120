using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using JetBrains.dotCover.Workspace.Impl.CoverageTree.Model;

namespace JetBrains.dotCover.Workspace.Impl.Reporting.Model
{
  /// <summary>
  /// What the reports share: a node's counts, the machine-specific info, the writing of files.
  /// Snapshots hold no per-test coverage, so asking for per-test info adds nothing to a report.
  /// </summary>
  internal static class ReportTree
  {
    public static object[] Counts(CoverageNode node) => new object[]
    {
      new XAttribute("CoveredStatements", node.CoveredStatements), new XAttribute("TotalStatements", node.TotalStatements),
      new XAttribute("CoveragePercent", node.CoveragePercent)
    };

    /// <summary>When the report was made and on which machine; nothing when that info is left out.</summary>
    public static IEnumerable<(string Name, string Value)> Environment(bool include) => include
      ? new[] { ("Generated", DateTime.Now.ToString("s")), ("MachineName", System.Environment.MachineName) }
      : new (string, string)[0];

    public static object[] EnvironmentAttributes(bool include) =>
      Environment(include).Select(e => (object) new XAttribute(e.Name, e.Value)).ToArray();

    public static int Percent(int covered, int total) => total == 0 ? 0 : covered * 100 / total;

    public static void Save(XElement root, string output) => new XDocument(root).Save(output);

    public static void Save(string text, string output) => File.WriteAllText(output, text, new UTF8Encoding(false));
  }
}
