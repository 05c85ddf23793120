using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.Reporting;
using JetBrains.dotCover.Workspace.Impl.CoverageTree.Model;
using static JetBrains.dotCover.Workspace.Impl.Reporting.Model.ReportHelpers;

namespace JetBrains.dotCover.Workspace.Impl.Reporting.Model
{
  /// <summary>
  /// The UncoveredLines report, plain text: one line per source file that has lines where no
  /// statement ran, the file relative to the sources root (when it lies below it) and the lines.
  /// <code>
  /// Program.cs: 25, 33
  /// </code>
  /// It reads the snapshot's methods through the filters, without the tree.
  /// </summary>
  public class UncoveredLinesReportBuilder : IUncoveredLinesReportBuilder
  {
    private readonly CoverageTreeModel myModel;

    public UncoveredLinesReportBuilder(CoverageTreeModel model) { myModel = model; }

    public Task BuildReport(string output, string sourcesRoot, IProgressId progressId) => Task.Run(() =>
    {
      var root = sourcesRoot == null ? null : Path.GetFullPath(sourcesRoot).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
      var lines = myModel.GetMethods().Where(m => m.Method.File != null)
        .SelectMany(m => m.Method.Statements.Select(s => (m.Method.File, s.Line, Covered: s.Hits > 0)))
        .GroupBy(s => s.File).OrderBy(f => f.Key, StringComparer.Ordinal)
        .Select(f => (File: root != null && f.Key.StartsWith(root) ? f.Key.Substring(root.Length) : f.Key,
          Lines: f.GroupBy(s => s.Line).Where(l => !l.Any(s => s.Covered)).Select(l => l.Key).OrderBy(l => l).ToList()))
        .Where(f => f.Lines.Count > 0)
        .Select(f => f.File + ": " + string.Join(", ", f.Lines) + "\n");
      Save(string.Concat(lines), output);
    });
  }
}
