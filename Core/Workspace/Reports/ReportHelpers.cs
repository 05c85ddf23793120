using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using JetBrains.dotCover.Workspace.Contract.Reporting;
using JetBrains.dotCover.Workspace.Impl.CoverageTree.Model;

namespace JetBrains.dotCover.Workspace.Impl.Reporting.Model
{
  /// <summary>
  /// What the reports share: a node's counts, the machine-specific info, the per-test info, the
  /// writing of files.
  /// </summary>
  internal static class ReportHelpers
  {
    /// <summary>What the per-test info can tell: snapshots list the tests that ran, not their own coverage.</summary>
    public const string PerTestNote =
      "Mono's coverage counters cover whole processes: the tests that ran are listed, and their coverage is not told apart";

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

    /// <summary>
    /// With per-test info asked for: &lt;Tests CoverageByTest="NotRecorded" Note&gt;&lt;Test Name/&gt;...;
    /// else nothing.
    /// </summary>
    public static XElement TestsElement(CoverageTreeModel model, ReportFeatures features) => features.PerTestInfo == null
      ? null
      : new XElement("Tests", new XAttribute("CoverageByTest", "NotRecorded"), new XAttribute("Note", PerTestNote),
        model.Tests.Select(t => new XElement("Test", new XAttribute("Name", t))));

    public static int Percent(int covered, int total) => total == 0 ? 0 : covered * 100 / total;

    public static void Save(XElement root, string output) => new XDocument(root).Save(output);

    public static void Save(string text, string output) => File.WriteAllText(output, text, new UTF8Encoding(false));
  }
}
