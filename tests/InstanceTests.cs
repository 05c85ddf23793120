/*
 * Starts coverage instances of the sample, steers them with the send command, and checks the
 * snapshots and errors that result. NewInstance gives each test a fresh folder with the sample
 * copied in and an id unique to that test. Start launches the runner that sets the instance up.
 * Kill, in each finally block, ends the processes carrying that id and removes the id's file from
 * the temp folder, so a failed test does not leave an instance holding the id. The sample runs
 * with wait, which keeps it alive until its input is closed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace JetBrains.dotCover.Tests
{
  /// <summary>Coverage instances: cover --StartInstance relaunches the runner as an instance that send controls over Rd.</summary>
  public class InstanceTests
  {

    [Fact]
    public void SendCoversPausesAndEndsAnInstanceWhichThenSavesItsSnapshot()
    {
      var (folder, id) = NewInstance();
      try
      {
        var start = Start(folder, "cover-mono", "--StartInstance=" + id, "--Output=i.snapshot", "--", "Sample.exe", "wait");
        Assert.True(start.ExitCode == 0, start.Output);
        Assert.Contains($"Instance started and ready to accept commands: InstanceId='{id}'", start.Output);
        Assert.Contains("Sample: waiting for input to close", start.Output);
        // The snapshot is written only when the instance ends, so none exists right after the
        // start.
        Assert.False(File.Exists(Path.Combine(folder, "i.snapshot")));

        // Pause and Cover are sent while the instance runs; GetSnapshotAndKillChildren ends it and
        // writes the snapshot, so it has to come last.
        foreach (var command in new[] { "Pause", "Cover", "GetSnapshotAndKillChildren" })
        {
          var send = Run.ConsoleRunner(folder, "send", "--Command=" + command, "--Instance=" + id);
          Assert.True(send.ExitCode == 0, command + ": " + send.Output);
          Assert.Contains("Send command successfully completed", send.Output);
        }
        // "wait" counts as 1 once the instance closed the sample's input
        Assert.Equal(new long[] { 1, 1, 1, 0, 1 }, Run.Hits(XDocument.Load(Path.Combine(folder, "i.snapshot")).Root, "Describe"));
        // After the instance has ended, send no longer knows its id.
        Assert.Contains("not found", Run.ConsoleRunner(folder, "send", "--Command=Cover", "--Instance=" + id).Output);
      }
      finally { Kill(id); }
    }

    [Fact]
    public void AnInstanceNeverToldToCoverSavesZeroHits()
    {
      var (folder, id) = NewInstance();
      try
      {
        // With CoverImmediately=false and no Cover command ever sent, nothing is recorded, so
        // every Describe statement in the snapshot has 0 hits.
        var start = Start(folder, "cover-mono", "--StartInstance=" + id, "--CoverImmediately=false", "--Output=p.snapshot", "--", "Sample.exe", "wait");
        Assert.True(start.ExitCode == 0, start.Output);
        var send = Run.ConsoleRunner(folder, "send", "--Command=GetSnapshotAndKillChildren", "--Instance=" + id);
        Assert.True(send.ExitCode == 0, send.Output);
        Assert.All(Run.Hits(XDocument.Load(Path.Combine(folder, "p.snapshot")).Root, "Describe"), h => Assert.Equal(0, h));
      }
      finally { Kill(id); }
    }

    [Fact]
    public void SendRefusesUnknownInstancesStartRefusesATakenIdAndSlowInstancesTimeOut()
    {
      var (folder, id) = NewInstance();
      try
      {
        var unknown = Run.ConsoleRunner(folder, "send", "--Command=Cover", "--Instance=" + id);
        // Before any start the id is unknown, which gives exit code 254.
        Assert.True(unknown.ExitCode == 254, unknown.Output);
        Assert.Contains($"dotCover instance with ID '{id}' not found", unknown.Output);

        // sleep ignores its closed input, so the instance cannot end within a second
        var start = Start(folder, "cover", "--StartInstance=" + id, "--TargetExecutable=/bin/sleep", "--Output=t.snapshot", "--", "20");
        Assert.True(start.ExitCode == 0, start.Output);
        // The first instance still holds the id, so a second start with it fails with 254.
        var second = Start(folder, "cover", "--StartInstance=" + id, "--TargetExecutable=/bin/sleep", "--Output=u.snapshot", "--", "20");
        Assert.True(second.ExitCode == 254, second.Output);
        Assert.Contains($"Specified instance ID is already in use: '{id}'", second.Output);

        // Timeout=1 allows one second, which sleep 20 outlasts, so send reports a timeout with
        // exit code 252.
        var timeout = Run.ConsoleRunner(folder, "send", "--Command=GetSnapshotAndKillChildren", "--Instance=" + id, "--Timeout=1");
        Assert.True(timeout.ExitCode == 252, timeout.Output);
        Assert.Contains("Command timed out", timeout.Output);
      }
      finally { Kill(id); }
    }

    private static (string, string) NewInstance()
    {
      var folder = Run.NewFolder();
      Run.CopySample(folder);
      // The t prefix and the 32 hex digits of a new GUID make the id unique to the test; the
      // sample is copied because cover-mono is given Sample.exe relative to the folder.
      return (folder, "t" + Guid.NewGuid().ToString("N"));
    }

    /// <summary>Like Run.ConsoleRunner, but reads standard output only: the instance keeps the standard error it inherits.</summary>
    private static Run Start(string folder, params string[] args)
    {
      var info = new ProcessStartInfo("mono", "--debug " + Path.Combine(Run.Bin, "dotCover.exe") + " " + string.Join(" ", args))
      {
        WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true
      };
      using (var process = Process.Start(info))
      {
        // Input is closed at once, so the runner never waits for anything from the test.
        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEndAsync();
        // Allows the runner 60 seconds and then kills it; reading the output then gets 5 more
        // seconds, and after that the output is taken as empty.
        if (!process.WaitForExit(60000)) process.Kill();
        return new Run { ExitCode = process.ExitCode, Output = output.Wait(5000) ? output.Result : "" };
      }
    }

    /// <summary>Kills the instance of the id, if still running, and the processes it started; drops its port file.</summary>
    private static void Kill(string id)
    {
      foreach (var proc in Directory.GetDirectories("/proc"))
      {
        // A /proc entry matches when its command line holds Instance: followed by the id; TryParse
        // skips entries whose names are not numbers.
        if (!Poll.Read(Path.Combine(proc, "cmdline")).Contains("Instance:" + id) || !int.TryParse(Path.GetFileName(proc), out var pid))
          continue;
        // pkill -P kills the children of the match, waiting up to 5 seconds, and then the match
        // itself is killed; a process already gone throws, and that is ignored.
        Process.Start("pkill", "-KILL -P " + pid)?.WaitForExit(5000);
        try { Process.GetProcessById(pid).Kill(); }
        catch (Exception) { }
      }
      File.Delete(Path.Combine(Path.GetTempPath(), "JetBrains", "DotCoverInstances", id));
    }

  }
}
