/*
 * Runs the console runner's help, version and invalid command lines, each in a folder from
 * Run.NewFolder, and checks exit codes, printed text and files left behind.
 */
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace JetBrains.dotCover.Tests
{
  public class ConsoleRunnerTests
  {
    [Fact]
    public void HelpListsTheCommandsOfThisPlatformAndPrintsACommandsFullText()
    {
      var folder = Run.NewFolder();
      var list = Run.ConsoleRunner(folder, "help");
      // The output is the failure message, to show what the runner printed.
      Assert.True(list.ExitCode == 0, list.Output);
      Assert.Contains("merge (m)", list.Output);
      Assert.Contains("exitcodes", list.Output);
      Assert.DoesNotContain("cover-iis", list.Output);

      var cover = Run.ConsoleRunner(folder, "help", "cover");
      Assert.Equal(0, cover.ExitCode);
      Assert.Contains("--TargetExecutable", cover.Output);
    }

    [Fact]
    public void VersionWritesTheProductVersionOnlyWhenAnOutputIsGiven()
    {
      var folder = Run.NewFolder();
      Assert.Equal(0, Run.ConsoleRunner(folder, "version").ExitCode);
      // No file may appear for a bare version; the same folder then takes v.xml, found there
      // because the relative --Output resolves against it.
      Assert.Empty(Directory.GetFiles(folder));

      var run = Run.ConsoleRunner(folder, "version", "--Output=v.xml");
      Assert.Equal(0, run.ExitCode);
      var version = XDocument.Load(Path.Combine(folder, "v.xml")).Root.Element("Version").Value;
      Assert.Equal(Shared.BuildScript.DotCoverBuildConstants.ProductVersion.ToString(), version);
    }

    /// <summary>
    /// In the first case args is empty, so the runner gets no arguments at all; all three cases
    /// must exit with 255 and point to help.
    /// </summary>
    [Theory]
    [InlineData("'Command' parameter is not specified")]
    [InlineData("Unknown command 'nosuch'", "nosuch")]
    [InlineData("Unknown help command 'nosuch'", "help", "nosuch")]
    public void InvalidCommandsAreValidationErrors(string message, params string[] args)
    {
      var run = Run.ConsoleRunner(Run.NewFolder(), args);
      Assert.Equal(255, run.ExitCode);
      Assert.Contains(message, run.Output);
      Assert.Contains("Type 'dotCover help' for usage.", run.Output);
    }
  }
}
