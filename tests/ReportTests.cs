/*
 * Builds each report type from one snapshot of the sample run with 5 and checks it against counts
 * taken from that same snapshot. ourFolder runs the cover once, on first use, and every Report
 * call writes into that folder. ourStatements parses the snapshot's statement elements once, so
 * expected totals come from the data the reports read. Method, TypeNode, AssertCounts and
 * AssertTotals read the Name and count attributes the tree-shaped reports share. The refusal and
 * analyze tests use folders of their own, so their file listings see nothing else.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JetBrains.dotCover.Tests
{
  /// <summary>
  /// report, and cover with reports, on a snapshot of the sample run with 5. The numbers expected are
  /// counted from the snapshot; Describe(5) ran 4 of its 5 statements.
  /// </summary>
  public class ReportTests
  {
    /// <summary>
    /// Lazy runs the cover only once, when a test first needs the folder, and every later caller
    /// gets that same folder.
    /// </summary>
    private static readonly Lazy<string> ourFolder = new Lazy<string>(() =>
    {
      var folder = Run.NewFolder();
      Run.CoverSample(folder, "a.snapshot", "5");
      return folder;
    });

    private static readonly Lazy<XElement[]> ourStatements = new Lazy<XElement[]>(() =>
      XDocument.Load(Path.Combine(ourFolder.Value, "a.snapshot")).Descendants("statement").ToArray());

    private static XElement[] Statements => ourStatements.Value;

    [Fact]
    public void XmlHoldsTheTreeWithStatementCounts()
    {
      var root = XDocument.Load(Report("r.xml", "--ReportType=Xml")).Root;
      AssertTotals(root);
      // CoveragePercent is covered times 100 divided by total in integers: 4 * 100 / 5 = 80, while
      // Unused's 0 of 1 gives 0.
      AssertCounts(Method(root, "Describe(int)"), 4, 5, 80);
      AssertCounts(Method(root, "Unused()"), 0, 1, 0);
      Assert.Equal(new[] { "Sample", "Sample.Shapes" }, root.Descendants("Namespace").Select(n => (string) n.Attribute("Name")));
    }

    [Fact]
    public void DetailedXmlAddsFilesAndStatements()
    {
      var root = XDocument.Load(Report("r.xml", "--ReportType=DetailedXml")).Root;
      AssertTotals(root);
      var statements = Method(root, "Describe(int)").Elements("Statement").ToList();
      // The Covered flags follow Describe's statements in order; the fourth is the return that
      // argument 5 does not reach.
      Assert.Equal(new[] { true, true, true, false, true }, statements.Select(s => (bool) s.Attribute("Covered")));
      // Statements refer to files by index, so the first statement's FileIndex is looked up in
      // FileIndices to get the file name.
      var file = root.Element("FileIndices").Elements().Single(f => (string) f.Attribute("Index") == (string) statements[0].Attribute("FileIndex"));
      Assert.EndsWith("Program.cs", (string) file.Attribute("Name"));
    }

    [Fact]
    public void TeamCityXmlGivesTheStatistics()
    {
      var root = XDocument.Load(Report("r.xml", "--ReportType=TeamCityXml")).Root;
      var statistics = root.Element("Statistics").Elements().ToDictionary(s => (string) s.Attribute("Key"), s => (int) s.Attribute("Value"));
      // A statement counts as covered when its hits are above 0.
      Assert.Equal(Statements.Count(s => (int) s.Attribute("hits") > 0), statistics["CodeCoverageAbsSCovered"]);
      Assert.Equal(Statements.Length, statistics["CodeCoverageAbsSTotal"]);
      // Statements are grouped by their parent element, one group per method, and a method counts
      // as covered when any of its statements has hits.
      var methods = Statements.GroupBy(s => s.Parent).ToList();
      Assert.Equal(methods.Count, statistics["CodeCoverageAbsMTotal"]);
      Assert.Equal(methods.Count(m => m.Any(s => (int) s.Attribute("hits") > 0)), statistics["CodeCoverageAbsMCovered"]);
      Assert.Equal(2, statistics["CodeCoverageAbsCTotal"]);
    }

    [Fact]
    public void UncoveredLinesListsPerFileTheLinesNoStatementCovered()
    {
      // Expected: the Program.cs line numbers at which every statement has 0 hits, each listed
      // once, in ascending order.
      var lines = Statements.Where(s => ((string) s.Parent.Attribute("file")).EndsWith("Program.cs"))
        .GroupBy(s => (int) s.Attribute("line")).Where(l => l.All(s => (int) s.Attribute("hits") == 0)).Select(l => l.Key).OrderBy(l => l);
      // Goes two levels up from the source file, so the report prints paths relative to that root,
      // as Sample/Program.cs.
      var root = Path.GetDirectoryName(Path.GetDirectoryName((string) Statements[0].Parent.Attribute("file")));
      Assert.Equal(new[] { "Sample/Program.cs: " + string.Join(", ", lines) },
        File.ReadAllLines(Report("r.txt", "--ReportType=UncoveredLines", "--SourcesRoot=" + root)));
    }

    [Fact]
    public void HtmlIsOnePageWithTheTotalsAndATableOfTheTree()
    {
      var page = File.ReadAllText(Report("r.html", "--ReportType=Html"));
      var (covered, total) = (Statements.Count(s => (int) s.Attribute("hits") > 0), Statements.Length);
      // The percent is truncated by integer division, as the page prints it: 4 of 5 gives 80, and
      // 2 of 3 would give 66.
      Assert.Contains($"<p>{covered} of {total} statements covered ({covered * 100 / total}%)</p>", page);
      Assert.Contains(">Describe(int)</td><td>4</td><td>5</td><td>80</td>", page);
    }

    [Fact]
    public void JsonHoldsTheTree()
    {
      var root = JObject.Parse(File.ReadAllText(Report("r.json", "--ReportType=Json")));
      Assert.Equal(Statements.Length, (int) root["TotalStatements"]);
      // Descendants finds the Describe(int) node at any depth of the JSON tree; Single requires
      // exactly one.
      var describe = root.Descendants().OfType<JObject>().Single(n => (string) n["Name"] == "Describe(int)");
      Assert.Equal(new[] { 4, 5, 80 }, new[] { "CoveredStatements", "TotalStatements", "CoveragePercent" }.Select(k => (int) describe[k]));
    }

    [Fact]
    public void NDependXmlGivesEachMethodsSequencePoints()
    {
      var root = XDocument.Load(Report("r.xml", "--ReportType=NDependXml")).Root;
      var describe = root.Descendants("method").Single(m => (string) m.Attribute("name") == "Describe(int)");
      Assert.Equal("Sample.Program", (string) describe.Attribute("class"));
      // visitcount carries the snapshot's hit counts per sequence point, the same 1, 1, 1, 0, 1 as
      // Describe's statements.
      Assert.Equal(new[] { 1, 1, 1, 0, 1 }, describe.Elements("seqpnt").Select(s => (int) s.Attribute("visitcount")));
      Assert.Equal(Statements.Length, root.Descendants("seqpnt").Count());
    }

    [Fact]
    public void SummaryXmlHoldsTheTotalsOnly()
    {
      var root = XDocument.Load(Report("r.xml", "--ReportType=SummaryXml")).Root;
      AssertTotals(root);
      // The summary root carries attributes only, with no child elements.
      Assert.Empty(root.Elements());
    }

    [Fact]
    public void OptionsChangeWhatTheReportsHold()
    {
      var hidden = XDocument.Load(Report("h.xml", "--HideAutoProperties")).Root;
      // With auto-properties hidden, Rectangle keeps only get_Area().
      Assert.Equal(new[] { "get_Area()" }, TypeNode(hidden, "Rectangle").Elements().Select(m => (string) m.Attribute("Name")));

      var excluded = XDocument.Load(Report("e.xml", "--ExcludeFileMasks=Shapes.cs")).Root;
      // Excluding Shapes.cs drops Rectangle and leaves only Program.cs statements in the total.
      Assert.Null(TypeNode(excluded, "Rectangle"));
      var program = Statements.Where(s => ((string) s.Parent.Attribute("file")).EndsWith("Program.cs")).ToList();
      Assert.Equal(program.Count, (int) excluded.Attribute("TotalStatements"));

      var grouped = XDocument.Load(Report("g.xml", "--GroupNamespaces")).Root;
      // With GroupNamespaces, the node two levels above Rectangle is named Sample.
      Assert.Equal("Sample", (string) TypeNode(grouped, "Rectangle").Parent.Parent.Attribute("Name"));

      var statements = XDocument.Load(Report("s.xml", "--IncludeStatementInfo")).Root;
      // No ReportType is passed here; the report must state the type checked here and hold
      // Statement elements.
      Assert.Equal("TeamCityXml", (string) statements.Attribute("ReportType"));
      Assert.NotEmpty(statements.Descendants("Statement"));
    }

    [Theory]
    [InlineData(254, "Output files are not specified for the following report types: Html", "--ReportType=Xml,Html")]
    [InlineData(254, "Too many output files are specified", "--ReportType=Xml", "--Output=r2.xml")]
    [InlineData(255, "Parameter 'IncludeStatementInfo' is not valid for 'Html' report", "--ReportType=Html", "--IncludeStatementInfo")]
    public void ReportTypesAndOutputsThatDoNotPairAreRefused(int exitCode, string message, params string[] args)
    {
      var folder = Run.NewFolder();
      // Each case gets a fresh folder with only a copy of the snapshot, so the file list at the
      // end proves that no report was written.
      File.Copy(Path.Combine(ourFolder.Value, "a.snapshot"), Path.Combine(folder, "a.snapshot"));
      // The base arguments already give one output, r.xml: with Xml,Html there is no output left
      // for Html, and a second output is one too many for Xml alone.
      var run = Run.ConsoleRunner(folder, new[] { "report", "--Source=a.snapshot", "--Output=r.xml" }.Concat(args).ToArray());
      Assert.True(exitCode == run.ExitCode, run.Output);
      Assert.Contains(message, run.Output);
      Assert.Equal(new[] { "a.snapshot" }, Directory.GetFiles(folder).Select(Path.GetFileName));
    }

    [Fact]
    public void AnalyzeBuildsAnXmlReportInsteadOfASnapshot()
    {
      var folder = Run.NewFolder();
      // With -2 instead of 5, Describe is still expected to cover 4 of its 5 statements.
      var run = Run.ConsoleRunner(folder, "analyze", "--TargetExecutable=/usr/bin/mono", "--Output=r.xml", "--", Run.Sample, "-2");
      Assert.True(run.ExitCode == 0, run.Output);
      var root = XDocument.Load(Path.Combine(folder, "r.xml")).Root;
      Assert.Equal("Xml", (string) root.Attribute("ReportType"));
      AssertCounts(Method(root, "Describe(int)"), 4, 5, 80);
      // analyze must leave only the XML report, with no snapshot file in the folder.
      Assert.Equal(new[] { "r.xml" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
    }

    /// <summary>Runs report on the sample's snapshot into the output; returns its path.</summary>
    private static string Report(string output, params string[] args)
    {
      // Every report is written into the shared folder and reads its a.snapshot by relative name.
      var run = Run.ConsoleRunner(ourFolder.Value, new[] { "report", "--Output=" + output, "--Source=a.snapshot" }.Concat(args).ToArray());
      Assert.True(run.ExitCode == 0, run.Output);
      return Path.Combine(ourFolder.Value, output);
    }

    /// <summary>
    /// Single throws unless exactly one Method node has the name.
    /// </summary>
    private static XElement Method(XElement root, string name) => root.Descendants("Method").Single(m => (string) m.Attribute("Name") == name);

    /// <summary>
    /// SingleOrDefault gives null when the type is absent, which the exclusion check relies on.
    /// </summary>
    private static XElement TypeNode(XElement root, string name) => root.Descendants("Type").SingleOrDefault(t => (string) t.Attribute("Name") == name);

    private static void AssertCounts(XElement node, int covered, int total, int percent) =>
      Assert.Equal(new[] { covered, total, percent },
        new[] { "CoveredStatements", "TotalStatements", "CoveragePercent" }.Select(a => (int) node.Attribute(a)));

    private static void AssertTotals(XElement root)
    {
      var covered = Statements.Count(s => (int) s.Attribute("hits") > 0);
      // Expected totals come from the snapshot itself, with the percent truncated by integer
      // division.
      AssertCounts(root, covered, Statements.Length, covered * 100 / Statements.Length);
    }
  }
}
