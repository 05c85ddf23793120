using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace JetBrains.dotCover.Tests
{
  /// <summary>Runs a program of the build under Mono in a folder of its own and collects what it printed.</summary>
  internal sealed class Run
  {
    public int ExitCode;
    public string Output;

    public static string Sample => Path.Combine(Bin, "Sample.exe");

    /// <summary>The hit counts of the statements of the sample's method in a snapshot, in source order.</summary>
    public static long[] Hits(XElement snapshot, string method) =>
      snapshot.Descendants("method").Where(m => ((string) m.Attribute("name")).StartsWith(method + " ("))
        .SelectMany(m => m.Elements("statement")).OrderBy(s => (int) s.Attribute("line"))
        .Select(s => (long) s.Attribute("hits")).ToArray();

    public static int FreePort()
    {
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      var port = ((IPEndPoint) probe.LocalEndpoint).Port;
      probe.Stop();
      return port;
    }

    public static string Bin => Path.GetDirectoryName(new Uri(typeof(Run).Assembly.CodeBase).LocalPath);

    /// <summary>Copies the build output into the folder, where users other than the checkout's owner can read it; returns the server there.</summary>
    public static string CopyServer(string folder)
    {
      var bin = Directory.CreateDirectory(Path.Combine(folder, "bin")).FullName;
      foreach (var file in Directory.GetFiles(Bin))
        File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
      return Path.Combine(bin, "JetBrains.dotCover.RemoteCoverageServer.exe");
    }

    public static string NewFolder()
    {
      var folder = Path.Combine(Path.GetTempPath(), "dotCoverTests", Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      return folder;
    }

    /// <summary>Copies the sample and its symbols into the folder.</summary>
    public static void CopySample(string folder)
    {
      File.Copy(Sample, Path.Combine(folder, "Sample.exe"));
      File.Copy(Path.ChangeExtension(Sample, "pdb"), Path.Combine(folder, "Sample.pdb"));
    }

    /// <summary>Covers the sample run with the argument into the output in the folder; it must succeed.</summary>
    public static void CoverSample(string folder, string output, string argument, params string[] options)
    {
      var run = ConsoleRunner(folder, new[] { "cover", "--TargetExecutable=/usr/bin/mono", "--Output=" + output }.Concat(options).Concat(new[] { "--", Sample, argument }).ToArray());
      Assert.True(run.ExitCode == 0, run.Output);
    }

    public static Run ConsoleRunner(string folder, params string[] args) => Mono(folder, Path.Combine(Bin, "dotCover.exe"), args);

    public static Run Server(string folder, params string[] args) =>
      Mono(folder, Path.Combine(Bin, "JetBrains.dotCover.RemoteCoverageServer.exe"), args);

    public static Run Mono(string folder, string exe, params string[] args) =>
      Start("mono", folder, "--debug " + Quote(exe) + " " + string.Join(" ", Array.ConvertAll(args, Quote)));

    /// <summary>Runs the program as an unprivileged user, as an administrator's check sees it.</summary>
    public static Run AsNobody(string folder, string exe, params string[] args) =>
      Start("runuser", folder, "-u nobody -- env HOME=/tmp mono " + Quote(exe) + " " + string.Join(" ", Array.ConvertAll(args, Quote)));

    private static Run Start(string program, string folder, string arguments)
    {
      var info = new ProcessStartInfo(program, arguments)
      {
        WorkingDirectory = folder,
        UseShellExecute = false,
        RedirectStandardOutput = true,
        RedirectStandardError = true,
        RedirectStandardInput = true
      };
      using (var process = Process.Start(info))
      {
        process.StandardInput.Close();
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        if (!process.WaitForExit(300000)) process.Kill();
        return new Run { ExitCode = process.ExitCode, Output = output + error.Result };
      }
    }

    private static string Quote(string arg) => arg.IndexOfAny(new[] { ' ', '"' }) < 0 && arg.Length > 0 ? arg : "\"" + arg.Replace("\"", "\\\"") + "\"";
  }

  /// <summary>Waiting on servers that answer once they are ready.</summary>
  internal static class Poll
  {
    /// <summary>False when the call failed on the wire (not answering yet, or gone).</summary>
    public static bool Try(Action action)
    {
      try
      {
        action();
        return true;
      }
      catch (Exception e) when (e is CommunicationException || e is TimeoutException || e is AggregateException)
      {
        return false;
      }
    }

    public static void WaitFor(Func<bool> condition, string what, int seconds = 60)
    {
      var deadline = DateTime.Now.AddSeconds(seconds);
      while (!condition())
      {
        Assert.True(DateTime.Now < deadline, "no " + what);
        Thread.Sleep(200);
      }
    }

    /// <summary>A file of a process that may be gone (then "").</summary>
    public static string Read(string file)
    {
      try { return File.ReadAllText(file); }
      catch (Exception) { return ""; } // gone
    }
  }
}
