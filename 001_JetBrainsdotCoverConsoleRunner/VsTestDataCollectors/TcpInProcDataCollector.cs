using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Microsoft.VisualStudio.TestPlatform.ObjectModel.DataCollection;
using Microsoft.VisualStudio.TestPlatform.ObjectModel.DataCollector.InProcDataCollector;
using Microsoft.VisualStudio.TestPlatform.ObjectModel.InProcDataCollector;

namespace JetBrains.dotCover.ConsoleRunner.VsTestDataCollectors
{
  /// <summary>
  /// In-process data collector that vstest loads from the patched run settings (by assembly
  /// qualified name and codebase); it reports session and test starts to the runner over TCP.
  /// Its configuration names the runner's Hostname and Port, and CollectPerTest. Each event is one
  /// JSON line {"processId", "command", "args"} (args: the test's fully qualified name, Base64 of
  /// UTF-8), answered by one "ok" line that the collector waits for. Test events are sent only when
  /// CollectPerTest is set: without it the runner keeps all coverage in one group. A runner that
  /// cannot be reached or does not answer is reported on the error output and left alone.
  /// </summary>
  public class TcpInProcDataCollector : InProcDataCollection
  {
    private static readonly int ourTimeoutMs = (int) TimeSpan.FromMinutes(1).TotalMilliseconds;
    private readonly int myProcessId = Process.GetCurrentProcess().Id;
    private TcpClient myClient;
    private StreamReader myReader;
    private StreamWriter myWriter;
    private bool myCollectPerTest;

    public void Initialize(IDataCollectionSink dataCollectionSink) { }

    public void TestSessionStart(TestSessionStartArgs testSessionStartArgs)
    {
      try
      {
        var configuration = XElement.Parse(testSessionStartArgs.Configuration ?? "<Configuration/>");
        string Value(string name) => configuration.DescendantsAndSelf(name).FirstOrDefault()?.Value;
        myCollectPerTest = string.Equals(Value("CollectPerTest"), "true", StringComparison.OrdinalIgnoreCase);
        myClient = new TcpClient { ReceiveTimeout = ourTimeoutMs, SendTimeout = ourTimeoutMs };
        myClient.Connect(Value("Hostname"), int.Parse(Value("Port")));
        myReader = new StreamReader(myClient.GetStream(), new UTF8Encoding(false));
        myWriter = new StreamWriter(myClient.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
      }
      catch (Exception e)
      {
        Fail(e);
        return;
      }
      Send("session_start", null);
    }

    public void TestCaseStart(TestCaseStartArgs testCaseStartArgs)
    {
      if (myCollectPerTest)
        Send("test_start", testCaseStartArgs.TestCase.FullyQualifiedName);
    }

    public void TestCaseEnd(TestCaseEndArgs testCaseEndArgs)
    {
      if (myCollectPerTest)
        Send("test_end", null);
    }

    public void TestSessionEnd(TestSessionEndArgs testSessionEndArgs)
    {
      Send("session_end", null);
      myClient?.Close();
      myClient = null;
    }

    private void Send(string command, string args)
    {
      if (myClient == null)
        return;
      try
      {
        var encoded = args == null ? "" : Convert.ToBase64String(Encoding.UTF8.GetBytes(args));
        myWriter.WriteLine($"{{\"processId\":{myProcessId},\"command\":\"{command}\",\"args\":\"{encoded}\"}}");
        var answer = myReader.ReadLine();
        if (answer != "ok")
          throw new IOException($"Unexpected answer to '{command}': {answer ?? "connection closed"}");
      }
      catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
      {
        Fail(e);
      }
    }

    private void Fail(Exception e)
    {
      Console.Error.WriteLine("dotCover data collector: " + e.Message);
      myClient?.Close();
      myClient = null;
    }
  }
}
