/*
 * Implements the install command. It registers the Windows service through the controller and,
 * when the StartServer key is present, goes straight on to the start command with the same command
 * line and writer. The program checks for elevation before calling Execute.
 */
using JetBrains.Application.Hosting;
using JetBrains.dotCover.RemoteCoverageServer.Infrastructure;
using JetBrains.dotCover.RemoteCoverageServer.WinService;

namespace JetBrains.dotCover.RemoteCoverageServer.Commands
{
  internal class InstallServiceCommand : IRemoteCoverageServerCommand
  {
    private const string StartServerParameterName = "StartServer";

    private InstallServiceCommand()
    {
    }

    public string Name
    {
      get { return "install"; }
    }

    public string ShortName
    {
      get { return "i"; }
    }

    public bool RequiresElevatedPrivileges
    {
      get { return true; }
    }

    public int Execute(IHostCommandLine commandLine, IMessageWriter messageWriter)
    {
      if (!RemoteCoverageServerWinServiceController.InstallService(messageWriter))
        return ErrorCode.CANT_EXEC_COMMAND.AsInt32();
      // A failed install has already returned, so a start is never attempted after one; with
      // StartServer the exit code is whatever the start command returns.
      bool startServer = commandLine.IsKeyDefined(InstallServiceCommand.StartServerParameterName);
      if (!startServer)
        return ErrorCode.NORMAL_RUN.AsInt32();
      return StartServiceCommand.Instance.Execute(commandLine, messageWriter);
    }

    public static readonly InstallServiceCommand Instance = new InstallServiceCommand();
  }
}
