/*
 * Drives the cover commands against the sample and checks the snapshots they write. Each test gets
 * a fresh folder from Run.NewFolder, runs the console runner there, and loads the XML snapshot it
 * leaves. AssertSampleCovered holds the hit counts expected when the sample runs with argument 5.
 * Cover is the shared path for runs of that same sample that add one option. Every exit-code check
 * passes the runner's output as the assertion message, so a failure shows what was printed.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace JetBrains.dotCover.Tests
{
  /// <summary>The cover commands on the sample program (tests/Sample), whose Main takes a number and an exit code.</summary>
  public class CoverTests
  {

    [Fact]
    public void CoverRunsTheSampleUnderMonoAndSavesItsHitCounts()
    {
      var folder = Run.NewFolder();
      // Everything after -- goes to the target: mono is the executable, and the sample path with 5
      // are its arguments.
      var run = Run.ConsoleRunner(folder, "cover", "--TargetExecutable=/usr/bin/mono", "--Output=a.snapshot", "--", Run.Sample, "5");
      AssertSampleCovered(run, Path.Combine(folder, "a.snapshot"));
    }

    [Fact]
    public void CoverMonoRunsTheSampleOnThisMachinesMono()
    {
      var folder = Run.NewFolder();
      // cover-mono is given no TargetExecutable, so the sample is copied into the working folder
      // and named relative to it.
      Run.CopySample(folder);
      var run = Run.ConsoleRunner(folder, "cover-mono", "--Output=b.snapshot", "--", "Sample.exe", "5");
      AssertSampleCovered(run, Path.Combine(folder, "b.snapshot"));
    }

    [Fact]
    public void CoverReadsTheSampleConfigurationAndWarnsOfElementsItDoesNotRead()
    {
      var folder = Run.NewFolder();
      // help cover cover.xml writes a configuration template, whose elements are filled in below;
      // exit code 0 is required before it is loaded.
      Assert.Equal(0, Run.ConsoleRunner(folder, "help", "cover", "cover.xml").ExitCode);
      var config = XDocument.Load(Path.Combine(folder, "cover.xml"));
      var root = config.Root;
      root.Element("TargetExecutable").Value = "/usr/bin/mono";
      root.Element("TargetArguments").Value = Run.Sample + " 5";
      root.Element("TargetWorkingDir").Value = folder;
      root.Element("Output").Value = "c.snapshot";
      // An element the runner does not know, which makes it print the unused-parameter warning
      // checked below.
      root.Add(new XElement("NoSuchParameter", "1"));
      config.Save(Path.Combine(folder, "cover.xml"));

      var run = Run.ConsoleRunner(folder, "cover", "cover.xml");
      Assert.Contains("Not used XML parameter: 'NoSuchParameter'", run.Output);
      AssertSampleCovered(run, Path.Combine(folder, "c.snapshot"));
    }

    [Fact]
    public void FiltersLeaveCodeOutAndScopeAddsTheCodeOfAssembliesThatDidNotLoad()
    {
      var noModule = Cover("--Filters=-:module=Sample");
      Assert.Empty(noModule.Elements("module"));

      var noMarked = Cover("--AttributeFilters=Sample.SkipCoverageAttribute");
      Assert.Empty(Run.Hits(noMarked, "Marked"));
      Assert.NotEmpty(Run.Hits(noMarked, "Main"));

      // The stubs assembly is only added through Scope, so its statements must appear and every
      // one of them must have hits 0.
      var scoped = Cover("--Scope=" + Path.Combine(Run.Bin, "JetBrains.Stubs.dll"));
      var stubs = scoped.Elements("module").Single(m => (string) m.Attribute("name") == "JetBrains.Stubs");
      Assert.NotEmpty(stubs.Descendants("statement"));
      Assert.All(stubs.Descendants("statement"), s => Assert.Equal("0", (string) s.Attribute("hits")));
    }

    [Theory]
    [InlineData(253, "Analyzed application exited with code '3'", "cover", "--TargetExecutable=/usr/bin/mono", "--Output=a.snapshot", "--", "{sample}", "5", "3")]
    [InlineData(3, "Analyzed application exited with code '3'", "cover", "--TargetExecutable=/usr/bin/mono", "--Output=a.snapshot", "--ReturnTargetExitCode", "--", "{sample}", "5", "3")]
    [InlineData(255, "'TargetExecutable' parameter is not specified", "cover", "--Output=a.snapshot")]
    [InlineData(254, "TargetExecutable: file does not exist", "cover", "--TargetExecutable=missing.exe", "--Output=a.snapshot")]
    [InlineData(254, "The 'cover-iis' command is not supported on Linux", "cover-iis")]
    public void ExitCodesTellTargetFailuresValidationErrorsAndUnsupportedCommands(int exitCode, string message, params string[] args)
    {
      // InlineData holds only constants, so the sample's path comes in as the {sample}
      // placeholder. Expected codes: 253 when the target exits non-zero (here 3), that 3 itself
      // with ReturnTargetExitCode, 255 for a missing required parameter, and 254 for a failed
      // validation or an unsupported command.
      var run = Run.ConsoleRunner(Run.NewFolder(), args.Select(a => a.Replace("{sample}", Run.Sample)).ToArray());
      Assert.True(exitCode == run.ExitCode, run.Output);
      Assert.Contains(message, run.Output);
    }

    private static XElement Cover(string option)
    {
      // Runs the sample with 5 plus the one option and returns the snapshot root; each call uses
      // its own folder, so snapshots never overwrite each other.
      var folder = Run.NewFolder();
      Run.CoverSample(folder, "s.snapshot", "5", option);
      return XDocument.Load(Path.Combine(folder, "s.snapshot")).Root;
    }


    private static void AssertSampleCovered(Run run, string snapshotFile)
    {
      Assert.True(run.ExitCode == 0, run.Output);
      Assert.Contains("Sample: positive, square 25", run.Output);
      var snapshot = XDocument.Load(snapshotFile).Root;
      // Describe(5): the branch for n > 0 ran, the other return did not
      Assert.Equal(new long[] { 1, 1, 1, 0, 1 }, Run.Hits(snapshot, "Describe"));
      Assert.Equal(new long[] { 1 }, Run.Hits(snapshot, "Square"));
      // Unused's single statement must stay at 0 hits for argument 5.
      Assert.Equal(new long[] { 0 }, Run.Hits(snapshot, "Unused"));
      // Every statement of Main must count exactly 1 for argument 5.
      Assert.All(Run.Hits(snapshot, "Main"), h => Assert.Equal(1, h));
    }
  }
}
