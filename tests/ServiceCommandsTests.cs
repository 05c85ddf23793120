/*
 * Runs the server's service commands (install, start, status, stop, uninstall) against a private
 * copy of the server in a fresh temp folder, so tests never share binaries, port or service state.
 * The constructor points SERVICE_CONTROL_STATE at a folder inside the test folder, copies the
 * build output, and writes a free port into the copy's config. Expect then runs that copy under
 * Mono with one command and checks both the exit code and a substring of the output. Dispose
 * uninstalls whatever the state still records, kills a process left behind by a pid file, and
 * deletes the copied binaries.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Xml.Linq;
using JetBrains.dotCover.RemoteCoverageServer.Api;
using Xunit;

namespace JetBrains.dotCover.Tests
{
  /// <summary>
  /// The service commands on a copy of the server whose config names a free port, with the stand-in
  /// service control manager's state in the test's folder.
  /// </summary>
  public class ServiceCommandsTests : IDisposable
  {
    private const string Name = "JetBrains dotCover Remote Coverage Server";
    private readonly string myFolder = Run.NewFolder();
    private readonly string myState;
    private readonly string myExe;
    private readonly int myPort;

    public ServiceCommandsTests()
    {
      // Inherited by the commands and the service they start; the tests of a class run one at a time.
      myState = Path.Combine(myFolder, "state");
      Environment.SetEnvironmentVariable("SERVICE_CONTROL_STATE", myState);
      myExe = Run.CopyServer(myFolder);
      // FreePort binds loopback port 0 and reads back the port the system chose, so the service
      // listens on a port no other test copy has in its config.
      myPort = Run.FreePort();
      var config = XDocument.Load(myExe + ".config");
      // Single throws if the config has no PortNumber entry or more than one, so the test fails
      // here rather than starting a service on the default port.
      config.Descendants("add").Single(e => (string) e.Attribute("key") == "PortNumber").SetAttributeValue("value", myPort);
      config.Save(myExe + ".config");
    }

    private void Expect(int exitCode, string message, params string[] args)
    {
      var run = Run.Mono(myFolder, myExe, args);
      // The program's combined stdout and stderr is the assertion message, so a failure shows what
      // the command printed.
      Assert.True(run.ExitCode == exitCode && run.Output.Contains(message), run.Output);
    }

    [Fact]
    public void InstallStartStatusStopUninstallRoundTrip()
    {
      Expect(0, $"Service '{Name}' has been successfully installed.", "install");
      Expect(0, "Service status: Stopped", "status");
      Expect(0, $"Service '{Name}' has been successfully started.", "start");
      Expect(0, "Service status: Running", "status");
      // The version call only succeeds if the started service listens on the port written into the
      // copied config.
      var versions = new ChannelFactory<IVersionService>(RunningServer.Binding, $"net.tcp://127.0.0.1:{myPort}/IVersionService");
      Assert.Equal(Shared.BuildScript.DotCoverBuildConstants.ProductVersion.ToString(), versions.CreateChannel().GetVersion());
      Expect(0, $"Service '{Name}' has been successfully stopped.", "stop");
      Expect(0, $"Service '{Name}' has been successfully uninstalled.", "uninstall");
      // After uninstall, status fails with exit code 254 instead of reporting Stopped.
      Expect(254, $"Service '{Name}' is not installed.", "status");
    }

    [Fact]
    public void CommandsThatTheServiceStateRulesOutFail()
    {
      Expect(254, "Service is not installed.", "start");
      Expect(254, "Service is not installed.", "uninstall");
      Expect(0, "successfully installed.", "install");
      Expect(254, "Service is not running.", "stop");
      Expect(254, $"Failed to install service '{Name}'. The specified service already exists.", "install");
    }

    [Fact]
    public void InstallWithStartServerStartsTheService()
    {
      Expect(0, $"Service '{Name}' has been successfully started.", "install", "/StartServer");
      Expect(254, "Service is already running.", "start");
      Expect(0, "successfully uninstalled.", "uninstall");
    }

    public void Dispose()
    {
      var pidFile = Path.Combine(myState, "dotCoverRCS.pid");
      // The pid file is read before uninstall runs; its first space-separated field is the process
      // id used below.
      var key = File.Exists(pidFile) ? File.ReadAllText(pidFile) : "";
      if (File.Exists(Path.Combine(myState, "dotCoverRCS.service")))
        Run.Mono(myFolder, myExe, "uninstall"); // stops a running service
      try
      {
        // If the pid file is still there after uninstall, the service process is taken as not
        // stopped and is killed.
        if (key != "" && File.Exists(pidFile)) // not stopped in time
          Process.GetProcessById(int.Parse(key.Split(' ')[0])).Kill();
      }
      catch (ArgumentException)
      {
      }
      // Only bin is deleted; the state folder and the rest of the test folder stay behind.
      Directory.Delete(Path.Combine(myFolder, "bin"), true);
    }
  }
}
