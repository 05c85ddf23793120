/*
 * Checks the remote coverage server's command-line handling: help by its short name or in any
 * case, the usage with exit code 255 for no command, several commands or an unknown one, and the
 * administrative-rights check for a service command run as an unprivileged user.
 */
using Xunit;

namespace JetBrains.dotCover.Tests
{
  public class RemoteServerTests
  {
    [Theory]
    [InlineData("h")]
    [InlineData("HELP")]
    public void HelpPrintsTheUsageByNameOrShortNameInAnyCase(string command)
    {
      var run = Run.Server(Run.NewFolder(), command);
      Assert.True(run.ExitCode == 0, run.Output);
      Assert.Contains("PortNumber", run.Output);
      Assert.Contains("uninstall", run.Output);
    }

    [Theory]
    [InlineData("Command not specified.")]
    [InlineData("More than one command specified.", "help", "run")]
    [InlineData("Unknown command.", "nosuch")]
    public void AnythingButOneKnownCommandPrintsTheUsageAndFails(string message, params string[] args)
    {
      var run = Run.Server(Run.NewFolder(), args);
      Assert.Equal(255, run.ExitCode);
      Assert.Contains(message, run.Output);
      Assert.Contains("PortNumber", run.Output);
    }

    [Fact]
    public void ServiceCommandsNeedAdministrativeRights()
    {
      var folder = Run.NewFolder();
      // The server is copied into the fresh folder and run from there as nobody, and install must
      // fail with 254.
      var run = Run.AsNobody(folder, Run.CopyServer(folder), "install");
      Assert.Contains("Administrative rights are required", run.Output);
      Assert.Equal(254, run.ExitCode);
    }
  }
}
