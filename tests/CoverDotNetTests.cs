/*
 * Tests cover-dotnet end to end: one dotnet test run over a copy of SampleTests, made once through
 * Lazy, backs both facts, the second adding a vstest run in its folder, and a theory checks how
 * run settings given to the target are patched with the in-process data collector or refused.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JetBrains.dotCover.Tests
{
  /// <summary>
  /// cover-dotnet on test runs of tests/SampleTests (two xunit tests over the sample), copied to a
  /// folder of its own and built there against the sample beside the tests.
  /// </summary>
  public class CoverDotNetTests
  {
    /// <summary>
    /// Full names of the two sample tests, in the order that the collector's test_start messages
    /// and both reports must follow.
    /// </summary>
    private static readonly string[] ourTests =
      { "SampleTests.ProgramTests.MainReturnsTheExitCodeItIsGiven", "SampleTests.ProgramTests.AreaIsWidthTimesHeight" };

    /// <summary>The folder of one 'dotnet test' run: the project, its build, t.snapshot and log.txt.</summary>
    private static readonly Lazy<(string Folder, Run Run)> ourTestRun = new Lazy<(string, Run)>(() =>
    {
      // Whichever fact asks first runs this build and cover; the other reuses the folder, its
      // build output and t.snapshot.
      var folder = Run.NewFolder();
      foreach (var file in Directory.GetFiles(Path.Combine(Run.Bin, "SampleTests")))
        File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
      // Everything after '--' is the target command line; -p:SampleExe sets an MSBuild property to
      // the path of Sample.exe in Run.Bin.
      return (folder, Run.ConsoleRunner(folder, "cover-dotnet", "--Output=t.snapshot", "--LogFile=log.txt", "--",
        "test", "SampleTests.csproj", "-p:SampleExe=" + Path.Combine(Run.Bin, "Sample.exe")));
    });

    [Fact]
    public void DotNetTestRunsTheTestsWithTheCollectorAndTheSnapshotHoldsTheSampleCoverage()
    {
      var (folder, run) = ourTestRun.Value;
      Assert.True(run.ExitCode == 0, run.Output);
      Assert.Matches(@"Passed:\s+2,", run.Output);
      var log = File.ReadAllText(Path.Combine(folder, "log.txt"));
      Assert.Contains("assemblyQualifiedName=\"JetBrains.dotCover.ConsoleRunner.VsTestDataCollectors.TcpInProcDataCollector,", log);
      // One added argument follows the project, then -s: with a rooted path.
      Assert.Matches(@"Patched target arguments: test SampleTests.csproj \S+ -s:/", log);
      Assert.Contains("InProcDataCollector connected", log);
      Assert.Matches(@"command=session_start(.|\n)*'Start ' command processed(.|\n)*command=session_end(.|\n)*'SaveSnapshot' command processed", log);

      var snapshot = XDocument.Load(Path.Combine(folder, "t.snapshot")).Root;
      // Names are sorted first, so the modules' order in the snapshot does not matter.
      Assert.Equal(new[] { "Sample", "SampleTests" }, snapshot.Elements("module").Select(m => (string) m.Attribute("name")).OrderBy(n => n));
      Assert.All(Run.Hits(snapshot, "Main"), h => Assert.Equal(1, h));
      Assert.Equal(new long[] { 2 }, Run.Hits(snapshot, "get_Area")); // Main's area and the test's
      Assert.Equal(new long[] { 0 }, Run.Hits(snapshot, "Unused"));
      // No test elements here: this run lacks --IncludePerTestInfo, which the next fact passes.
      Assert.Empty(snapshot.Elements("test"));
    }

    [Fact]
    public void CollectorAndServiceExchangeEveryTestAndTheReportsListTheTests()
    {
      // vstest needs the build in bin/Debug/net48 from the shared run, so this fact takes its
      // folder; if it runs first, the Lazy builds now.
      var folder = ourTestRun.Value.Folder;
      var run = Run.ConsoleRunner(folder, "cover-dotnet", "--ReportType=Xml,Json", "--Output=r.xml;r.json", "--IncludePerTestInfo",
        "--LogFile=vstest.txt", "--", "vstest", "bin/Debug/net48/SampleTests.dll");
      Assert.True(run.ExitCode == 0, run.Output);
      // Each collector command becomes 'command args' and each 'response sent' becomes 'ok'; a
      // command with no args keeps its trailing space, as 'session_start ' shows, so the array
      // alternates request and reply.
      var messages = Regex.Matches(File.ReadAllText(Path.Combine(folder, "vstest.txt")), @"InProcDataCollector: (pid=\d+, command=(\w+), args=(.*)|response sent)")
        .Cast<Match>().Select(m => m.Groups[2].Success ? m.Groups[2].Value + " " + m.Groups[3].Value.Trim() : "ok").ToArray();
      Assert.Equal(new[] { "session_start ", "ok", "test_start " + ourTests[0], "ok", "test_end ", "ok",
        "test_start " + ourTests[1], "ok", "test_end ", "ok", "session_end ", "ok" }, messages);

      var xml = XDocument.Load(Path.Combine(folder, "r.xml")).Root.Element("Tests");
      Assert.Equal("NotRecorded", (string) xml.Attribute("CoverageByTest"));
      Assert.Equal(ourTests, xml.Elements("Test").Select(t => (string) t.Attribute("Name")));
      var json = JObject.Parse(File.ReadAllText(Path.Combine(folder, "r.json")))["Tests"];
      Assert.Equal(ourTests, json["Names"].Select(t => (string) t));
    }

    /// <summary>The target fails at once (no such project): only the run settings given to it matter.</summary>
    [Theory]
    [InlineData("-s my.runsettings", "<RunConfiguration><ResultsDirectory>results</ResultsDirectory></RunConfiguration>", null)]
    [InlineData("--settings old.testsettings", null, "dotCover does not support legacy TestSettings. You should use RunSettings instead.")]
    [InlineData("-s my.runsettings", "<MSTest><SettingsFile>old.testsettings</SettingsFile></MSTest>", "dotCover does not support legacy MSTest run settings")]
    [InlineData("-- MSTest.SettingsFile=old.testsettings", null, "dotCover does not support legacy MSTest run settings")]
    [InlineData("-s none.runsettings", null, "Settings file '{folder}/none.runsettings' does not exist")]
    public void RunSettingsArePatchedOrRefused(string settingsArguments, string settings, string refusal)
    {
      // With settings null no my.runsettings is written: the second and fourth cases set legacy
      // settings by arguments alone, and the last names a file that does not exist.
      var folder = Run.NewFolder();
      if (settings != null)
        File.WriteAllText(Path.Combine(folder, "my.runsettings"), "<RunSettings>" + settings + "</RunSettings>");
      // settingsArguments is split on spaces and appended after the project, so '-s
      // my.runsettings' arrives as two arguments.
      var run = Run.ConsoleRunner(folder, new[] { "cover-dotnet", "--Output=a.snapshot", "--LogFile=log.txt", "--", "test", "none.csproj" }
        .Concat(settingsArguments.Split(' ')).ToArray());
      // Every case reads log.txt, refused ones too, so each expects the runner to write the log.
      var log = File.ReadAllText(Path.Combine(folder, "log.txt"));
      if (refusal != null)
      {
        Assert.Contains(refusal.Replace("{folder}", folder), run.Output);
        Assert.Contains("Coverage results may be inconsistent.", run.Output);
        Assert.DoesNotContain("Patched target arguments", log);
        return;
      }
      Assert.Matches(@"Patched target arguments: test none.csproj -s /\S+", log);
      // the patched file lives as long as the run: its text is in the log
      var runSettings = XDocument.Parse(Regex.Match(log, @"Patched RunSettings:\n(.*?</RunSettings>)", RegexOptions.Singleline).Groups[1].Value).Root;
      var collector = runSettings.Element("InProcDataCollectionRunSettings").Element("InProcDataCollectors").Element("InProcDataCollector");
      Assert.EndsWith("/JetBrains.dotCover.ConsoleRunner.VsTestDataCollectors.dll", (string) collector.Attribute("codebase"));
      Assert.Equal(new[] { "127.0.0.1", "False" }, new[] { "Hostname", "CollectPerTest" }.Select(n => (string) collector.Element("Configuration").Element(n)));
    }
  }
}
