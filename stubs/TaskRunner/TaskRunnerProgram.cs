// Stand-in for the vendor's unit-test task-runner process: connects to the unit-test server, runs
// the program that the client asks for as its one "test" and reports the run in packets.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;

namespace JetBrains.ReSharper.TaskRunner
{
  /// <summary>
  /// Args: host, port, run id. Sends &lt;agent id&gt;, then waits for &lt;run program arguments&gt;
  /// (or &lt;exit&gt;), runs that Mono program and sends &lt;task-start&gt;, one &lt;output&gt; per line
  /// it writes (or why it could not start), &lt;task-finish exit-code&gt; and &lt;run-finished&gt;, then exits.
  /// Packets are XML elements framed as BinaryWriter writes strings.
  /// </summary>
  public static class TaskRunnerProgram
  {
    public static int Main(string[] args)
    {
      if (args.Length != 3)
      {
        Console.Error.WriteLine("Usage: JetBrains.ReSharper.TaskRunner.exe <host> <port> <run id>");
        return 2;
      }
      using (var client = new TcpClient(args[0], int.Parse(args[1])))
      using (var stream = client.GetStream())
      {
        var reader = new BinaryReader(stream, Encoding.UTF8);
        var writer = new BinaryWriter(stream, Encoding.UTF8);
        void Send(XElement packet) { lock (writer) { writer.Write(packet.ToString(SaveOptions.DisableFormatting)); writer.Flush(); } }

        Send(new XElement("agent", new XAttribute("id", args[2])));
        XElement run;
        do run = XElement.Parse(reader.ReadString()); while (run.Name != "run" && run.Name != "exit");
        if (run.Name == "exit")
          return 0;

        var program = (string) run.Attribute("program");
        Send(new XElement("task-start", new XAttribute("program", program)));
        var process = new Process
        {
          StartInfo = new ProcessStartInfo(program, (string) run.Attribute("arguments") ?? "")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true }
        };
        process.OutputDataReceived += (_, e) => { if (e.Data != null) Send(new XElement("output", new XAttribute("text", e.Data))); };
        int exitCode;
        try
        {
          process.Start();
          process.BeginOutputReadLine();
          process.WaitForExit();
          exitCode = process.ExitCode;
        }
        catch (Win32Exception e) // the program could not be started
        {
          Send(new XElement("output", new XAttribute("text", e.Message)));
          exitCode = -1;
        }
        Send(new XElement("task-finish", new XAttribute("exit-code", exitCode)));
        Send(new XElement("run-finished"));
        return 0;
      }
    }
  }
}
