/*
 * Tests the console runner's merge, list, delete and zip commands on real snapshots made by
 * covering the sample twice, once with 5 and once with -2, each pair in a fresh temp folder. Each
 * command is driven by command-line options and, in one test, by an XML parameter file built by
 * Xml. Merged hit counts are read back with Run.Hits, which orders a method's statements by source
 * line. A theory covers failures: a pattern matching nothing and a source that is not a snapshot.
 * Each must exit with 254, print its message, and leave every file in place.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace JetBrains.dotCover.Tests
{
  /// <summary>merge, list, delete and zip on snapshots that cover made of the sample program.</summary>
  public class SnapshotCommandsTests
  {

    [Fact]
    public void MergeSumsTheHitsOfTwoRunsAndPrintsItsSteps()
    {
      var folder = CoverTwice();
      // Sources here are separated by ';', while the list test uses ':'; both forms are given to
      // the runner.
      var run = Run.ConsoleRunner(folder, "merge", "--Source=a.snapshot;b.snapshot", "--Output=m.snapshot");
      Assert.True(run.ExitCode == 0, run.Output);
      // Merge reports its progress per source, so two sources end with step 2 of 2.
      Assert.Contains("Merging snapshot 2 of 2", run.Output);
      var merged = XDocument.Load(Path.Combine(folder, "m.snapshot")).Root;
      // Describe(5) took the n > 0 branch, Describe(-2) the other
      Assert.Equal(new long[] { 2, 2, 1, 1, 2 }, Run.Hits(merged, "Describe"));
      // Square has one statement, run once per run, so 1 + 1 = 2 after the merge.
      Assert.Equal(new long[] { 2 }, Run.Hits(merged, "Square"));
      // Unused is never called, so it has 0 hits in both snapshots and still 0 in the merge.
      Assert.Equal(new long[] { 0 }, Run.Hits(merged, "Unused"));
    }

    [Fact]
    public void ListWritesTheFilesOfASnapshot()
    {
      var folder = CoverTwice();
      var run = Run.ConsoleRunner(folder, "list", "--Source=a.snapshot:b.snapshot", "--Output=files.txt");
      Assert.True(run.ExitCode == 0, run.Output);
      // list writes one absolute path per line, in the order the sources were given.
      Assert.Equal(new[] { "a.snapshot", "b.snapshot" }.Select(f => Path.Combine(folder, f)),
        File.ReadAllLines(Path.Combine(folder, "files.txt")));
    }

    [Fact]
    public void DeleteRemovesTheFilesOfASnapshot()
    {
      var folder = CoverTwice();
      var run = Run.ConsoleRunner(folder, "delete", "--Source=a.snapshot");
      Assert.True(run.ExitCode == 0, run.Output);
      Assert.False(File.Exists(Path.Combine(folder, "a.snapshot")));
      // delete removes only the snapshot it was given; the other covered run is untouched.
      Assert.True(File.Exists(Path.Combine(folder, "b.snapshot")));
    }

    [Fact]
    public void ZipWritesAnArchiveFromWhichTheSnapshotOpensAgain()
    {
      var folder = CoverTwice();
      var run = Run.ConsoleRunner(folder, "zip", "--Source=a.snapshot", "--Output=a.zip");
      Assert.True(run.ExitCode == 0, run.Output);
      // The archive holds exactly one entry, named after the snapshot file without any folder.
      using (var zip = new ZipArchive(File.OpenRead(Path.Combine(folder, "a.zip"))))
        Assert.Equal("a.snapshot", zip.Entries.Single().FullName);
      // merge opens the zipped snapshot: a merge of it alone gives back its hits
      run = Run.ConsoleRunner(folder, "merge", "--Source=a.zip", "--Output=z.snapshot");
      Assert.True(run.ExitCode == 0, run.Output);
      // Merging the zipped snapshot on its own must reproduce the original text exactly, which
      // shows zip kept the whole snapshot.
      Assert.Equal(File.ReadAllText(Path.Combine(folder, "a.snapshot")), File.ReadAllText(Path.Combine(folder, "z.snapshot")));
    }

    [Fact]
    public void EachCommandRunsFromItsXmlFile()
    {
      var folder = CoverTwice();
      // Repeated Source elements act like a separated list, and the b*.snapshot pattern is
      // expanded against the folder.
      Xml(folder, "merge", new XElement("Source", "a.snapshot"), new XElement("Source", "b*.snapshot"), new XElement("Output", "m.snapshot"));
      Assert.Equal(new long[] { 2, 2, 1, 1, 2 }, Run.Hits(XDocument.Load(Path.Combine(folder, "m.snapshot")).Root, "Describe"));
      Xml(folder, "list", new XElement("Source", "m.snapshot"), new XElement("Output", "files.txt"));
      Assert.Equal(new[] { Path.Combine(folder, "m.snapshot") }, File.ReadAllLines(Path.Combine(folder, "files.txt")));
      Xml(folder, "zip", new XElement("Source", "m.snapshot"), new XElement("Output", "m.zip"));
      Assert.True(File.Exists(Path.Combine(folder, "m.zip")));
      Xml(folder, "delete", new XElement("Source", "m.snapshot"));
      Assert.False(File.Exists(Path.Combine(folder, "m.snapshot")));
    }

    [Theory]
    [InlineData("Could not find any file matching the pattern specified in 'Source' parameter", "merge", "--Source=none*.snapshot", "--Output=m.snapshot")]
    [InlineData("Failed to merge snapshots. '{folder}/x.txt' is not a coverage snapshot", "merge", "--Source=a.snapshot;x.txt", "--Output=m.snapshot")]
    [InlineData("Specified source \"{folder}/x.txt\" is not a coverage snapshot", "list", "--Source=x.txt", "--Output=files.txt")]
    [InlineData("Specified source \"{folder}/x.txt\" is not a coverage snapshot", "delete", "--Source=a.snapshot;x.txt")]
    public void CommandsRefuseSourcesThatAreNotSnapshotsAndPatternsThatMatchNothing(string message, params string[] args)
    {
      var folder = Run.NewFolder();
      // a.snapshot is only a bare root element; the tests show it must survive both failed merges
      // and the failed delete.
      File.WriteAllText(Path.Combine(folder, "a.snapshot"), "<dotCoverSnapshot version=\"1\" />");
      File.WriteAllText(Path.Combine(folder, "x.txt"), "not a snapshot");
      var run = Run.ConsoleRunner(folder, args);
      // 254 is the runner's failure exit code, as in the service command tests.
      Assert.True(run.ExitCode == 254, run.Output);
      // The {folder} placeholder in the expected message becomes the actual temp folder, because
      // the runner prints the full path of the rejected file.
      Assert.Contains(message.Replace("{folder}", folder), run.Output);
      // nothing is written or deleted
      Assert.True(File.Exists(Path.Combine(folder, "a.snapshot")));
      // Neither output file may exist, so a failing merge or list writes nothing partial.
      Assert.False(File.Exists(Path.Combine(folder, "m.snapshot")) || File.Exists(Path.Combine(folder, "files.txt")));
    }

    /// <summary>A folder with a.snapshot (the sample run with 5) and b.snapshot (with -2).</summary>
    private static string CoverTwice()
    {
      var folder = Run.NewFolder();
      // Coverage runs one after the other, and CoverSample asserts exit code 0, so a failed run
      // stops the test here.
      Run.CoverSample(folder, "a.snapshot", "5");
      Run.CoverSample(folder, "b.snapshot", "-2");
      return folder;
    }

    /// <summary>Writes the command's XML file from the given elements and runs the command on it.</summary>
    private static void Xml(string folder, string command, params XElement[] elements)
    {
      var file = Path.Combine(folder, command + ".xml");
      // The root element is the command name with a capital first letter plus "Params", e.g.
      // "merge" becomes MergeParams.
      new XElement(char.ToUpper(command[0]) + command.Substring(1) + "Params", elements).Save(file);
      // The parameter file's path is the only argument after the command name.
      var run = Run.ConsoleRunner(folder, command, file);
      Assert.True(run.ExitCode == 0, run.Output);
    }

  }
}
