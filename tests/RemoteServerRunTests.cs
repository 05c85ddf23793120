/*
 * Starts the remote coverage server's run command on a free loopback port and calls its services
 * over net.tcp. RunningServer launches the server inside script so that it has a pseudo-terminal.
 * It collects the server's output line by line under a lock and waits for the ready message before
 * any client call. Stop finds the server as the terminal's child through /proc and sends it
 * SIGINT. RemoteServerRunTests shares one RunningServer across its tests as a class fixture, while
 * the test that stops a server starts its own. PingedClient is the callback object for duplex
 * registration and signals when the server checks on it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using JetBrains.dotCover.RemoteCoverageServer.Api;
using JetBrains.dotCover.RemoteCoverageServer.Api.Callbacks;
using Xunit;

namespace JetBrains.dotCover.Tests
{
  /// <summary>
  /// `run` on a free loopback port, in a terminal of its own (Mono raises Ctrl-C only for a terminal),
  /// and clients of its services.
  /// </summary>
  public sealed class RunningServer : IDisposable
  {
    private readonly Process myTerminal;
    private readonly StringBuilder myOutput = new StringBuilder();

    public RunningServer()
    {
      Port = Run.FreePort();
      var exe = Path.Combine(Run.Bin, "JetBrains.dotCover.RemoteCoverageServer.exe");
      // exec replaces the shell with mono, so the server is the direct child of script, which Stop
      // relies on when it looks up the terminal's child.
      var command = $"exec mono --debug '{exe}' run /PortNumber={Port} '/PathToFileStorages={Storages}'";
      // script's -q quiets its own messages, -f flushes output as it comes, -e returns the child's
      // exit code and -c runs the command; the typescript goes to /dev/null, so output is read
      // only through the redirected stream.
      myTerminal = Process.Start(new ProcessStartInfo("script", $"-qfec \"{command}\" /dev/null")
      {
        WorkingDirectory = Folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true
      });
      // Lines arrive on another thread, so appends to the buffer and reads of it take the same
      // lock.
      myTerminal.OutputDataReceived += (_, e) => { lock (myOutput) myOutput.AppendLine(e.Data); };
      myTerminal.BeginOutputReadLine();
      // Waits up to 60 seconds for the ready line or an early exit; on a timeout the terminal is
      // killed, and the assertion below fails showing the output so far.
      var ready = SpinWait.SpinUntil(() => Output.Contains("ready to accept requests") || myTerminal.HasExited, 60000);
      if (!ready)
        myTerminal.Kill();
      Assert.Contains($"Remote Coverage Server is ready to accept requests on port {Port}.", Output);
    }

    public string Folder { get; } = Run.NewFolder();
    public string Storages => Path.Combine(Folder, "storages");
    public int Port { get; }

    public string Output
    {
      get { lock (myOutput) return myOutput.ToString(); }
    }

    /// <summary>
    /// No security, and the maximum sizes and quotas, so large uploads such as the 100000-character
    /// file below fit into one message.
    /// </summary>
    public static NetTcpBinding Binding => new NetTcpBinding(SecurityMode.None)
      { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue, ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max };

    private string Address<T>() => $"net.tcp://127.0.0.1:{Port}/{typeof(T).Name}";

    public T Client<T>() => new ChannelFactory<T>(Binding, Address<T>()).CreateChannel();

    public T DuplexClient<T>(object callback) =>
      new DuplexChannelFactory<T>(new InstanceContext(callback), Binding, Address<T>()).CreateChannel();

    /// <summary>Ctrl-C (SIGINT) to the server; the result is the terminal's exit code, the server's.</summary>
    public int Stop()
    {
      // The server is the one process whose parent is the terminal; Single throws if there is none
      // or if there are several.
      var serverPid = Directory.GetDirectories("/proc").Select(Path.GetFileName).Single(pid => ParentOf(pid) == myTerminal.Id.ToString());
      Assert.Equal(0, kill(int.Parse(serverPid), 2)); // SIGINT
      var stopped = myTerminal.WaitForExit(60000);
      // If the server has not ended within 60 seconds it gets SIGKILL (9), so it does not outlive
      // the test, and then the assertion fails.
      if (!stopped)
        kill(int.Parse(serverPid), 9);
      Assert.True(stopped, Output);
      myTerminal.WaitForExit(); // the last output lines
      return myTerminal.ExitCode;
    }

    [DllImport("libc")]
    private static extern int kill(int pid, int signal);

    internal static string ParentOf(string pid)
    {
      try
      {
        var stat = File.ReadAllText($"/proc/{pid}/stat");
        // In /proc/pid/stat the command name sits in parentheses and may contain spaces or ')', so
        // parsing starts after the last ')'; the state field comes next, then the parent pid. For
        // '123 (mono) S 45 ...' the rest is 'S 45 ...' and field 1 is 45.
        return stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1];
      }
      catch (Exception)
      {
        return null; // no process, or gone
      }
    }

    public void Dispose()
    {
      // A server that a test already stopped is not signalled again.
      if (!myTerminal.HasExited)
        Stop();
    }
  }

  /// <summary>
  /// Multiple concurrency without a synchronization context lets the ping callback run on its own
  /// thread while a test thread blocks on Pinged.
  /// </summary>
  [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
  public sealed class PingedClient : IClientRegistrationServiceCallbackContract
  {
    public readonly ManualResetEvent Pinged = new ManualResetEvent(false);

    public void CheckClientAvailability() => Pinged.Set();
  }

  /// <summary>
  /// One RunningServer is created for the class and handed to each test; the tests here unregister
  /// every client id they register on it.
  /// </summary>
  public class RemoteServerRunTests : IClassFixture<RunningServer>
  {
    private readonly RunningServer myServer;

    public RemoteServerRunTests(RunningServer server) => myServer = server;

    /// <summary>
    /// The text is uploaded as UTF-8 bytes in a memory stream.
    /// </summary>
    private static void Upload(IFileStorageService storage, string clientId, string path, string text) =>
      storage.UploadFile(new FileUploadRequest { ClientId = clientId, RelativePath = path, Content = new MemoryStream(Encoding.UTF8.GetBytes(text)) });

    private static string Download(IFileStorageService storage, string clientId, string path) =>
      new StreamReader(storage.DownloadFile(clientId, path)).ReadToEnd();

    [Fact]
    public void RunServesClientsUntilCtrlC()
    {
      using (var server = new RunningServer())
      {
        Assert.Contains($"Starting Remote Coverage Server on port {server.Port}...", server.Output);
        var version = server.Client<IVersionService>().GetVersion();
        Assert.Contains("Remote Coverage Server " + version, server.Output);
        var pages = new WebClient();
        // The same port also answers HTTP and serves each service's WSDL.
        Assert.Contains("GetVersion", pages.DownloadString($"http://127.0.0.1:{server.Port}/IVersionService?wsdl"));
        Assert.Contains("UploadFile", pages.DownloadString($"http://127.0.0.1:{server.Port}/IFileStorageService?wsdl"));

        var client = new PingedClient();
        var registration = server.DuplexClient<IClientRegistrationService>(client);
        // Registering through the duplex channel gives the server a callback to the PingedClient
        // for its availability checks.
        registration.RegisterClient("ide");
        var storage = server.Client<IFileStorageService>();
        Upload(storage, "ide", "bin/Tests.dll", "assembly");
        Assert.Equal("assembly", Download(storage, "ide", "bin/Tests.dll"));
        // The server pings its clients once a minute.
        Assert.True(client.Pinged.WaitOne(90000), "not pinged");
        registration.UnregisterClient("ide");

        // Exit code 0 after Ctrl-C means a normal shutdown; the output must show the wait before
        // the services stop.
        Assert.Equal(0, server.Stop());
        var output = server.Output;
        Assert.True(output.IndexOf("Waiting for server to stop...") < output.IndexOf("Stopping services..."), output);
        Assert.Contains("Server is stopped.", output);
      }
    }

    [Fact]
    public void ClientIdsAreTakenUntilUnregistered()
    {
      var registration = myServer.DuplexClient<IClientRegistrationService>(new PingedClient());
      registration.RegisterClient("twice");
      // A second registration of an id that is taken faults on the server and reaches the client
      // as a FaultException carrying the server's message.
      var error = Assert.Throws<FaultException<ExceptionDetail>>(() => registration.RegisterClient("twice"));
      Assert.Contains("Client with id 'twice' already exists", error.Message);
      registration.UnregisterClient("twice");
      registration.RegisterClient("twice");
      registration.UnregisterClient("twice");
      // Unregistering an id that was never registered must not fault.
      registration.UnregisterClient("never registered");
    }

    [Fact]
    public void FileStorageKeepsFilesPerClientUntilItIsGone()
    {
      var registration = myServer.DuplexClient<IClientRegistrationService>(new PingedClient());
      registration.RegisterClient("a");
      registration.RegisterClient("b");
      var storage = myServer.Client<IFileStorageService>();
      var folder = storage.GetStorageFolder("a");
      // Each client's storage folder lies directly inside the server's storages folder, one folder
      // per client.
      Assert.Equal(myServer.Storages, Path.GetDirectoryName(folder));
      Assert.NotEqual(folder, storage.GetStorageFolder("b"));

      Upload(storage, "a", "dir/f.txt", "one");
      // The backslash path names the same file as the slash path, so this upload replaces "one".
      Upload(storage, "a", "dir\\f.txt", "two");
      Upload(storage, "b", "dir/f.txt", new string('b', 100000));
      Assert.Equal("two", File.ReadAllText(Path.Combine(folder, "dir", "f.txt")));
      Assert.Equal("two", Download(storage, "a", "dir/f.txt"));
      Assert.Equal(100000, Download(storage, "b", "dir/f.txt").Length);
      Assert.Contains("No file 'g.txt'", Assert.Throws<FaultException<ExceptionDetail>>(() => storage.DownloadFile("a", "g.txt")).Message);
      // A relative path that climbs out of the storage folder is refused.
      Assert.Contains("no path below the storage folder", Assert.Throws<FaultException<ExceptionDetail>>(() => Upload(storage, "a", "../x", "")).Message);

      registration.UnregisterClient("a");
      // Unregistering a client deletes its folder and leaves other clients' files in place.
      Assert.False(Directory.Exists(folder));
      Assert.Equal(100000, Download(storage, "b", "dir/f.txt").Length);
      registration.UnregisterClient("b");
    }

    [Fact]
    public void PortInUseFailsTheStart()
    {
      // Port 0 lets the system pick a free port, and the listener keeps it bound, so the server's
      // own bind on that port fails.
      var taken = new TcpListener(IPAddress.Loopback, 0);
      taken.Start();
      try
      {
        var run = Run.Server(Run.NewFolder(), "run", "/PortNumber=" + ((IPEndPoint) taken.LocalEndpoint).Port);
        // Exit code 254 and no ready line: the server stops at the failed bind.
        Assert.Equal(254, run.ExitCode);
        Assert.Contains("Error occured: Address already in use.", run.Output);
        Assert.DoesNotContain("ready to accept requests", run.Output);
      }
      finally
      {
        taken.Stop();
      }
    }
  }
}
