/*
 * Implements the status command: it asks the service controller to write the installed service's
 * state through the message writer and turns the boolean result into an exit code. It needs no
 * elevation and is used through the shared Instance singleton.
 */
using JetBrains.Application.Hosting;
using JetBrains.dotCover.RemoteCoverageServer.WinService;
using JetBrains.dotCover.RemoteCoverageServer.Infrastructure;

namespace JetBrains.dotCover.RemoteCoverageServer.Commands
{
  internal class GetServiceStatusCommand : IRemoteCoverageServerCommand
  {
    private GetServiceStatusCommand()
    {
    }

    public string Name
    {
      get { return "status"; }
    }

    public string ShortName
    {
      get { return "status"; }
    }

    public bool RequiresElevatedPrivileges
    {
      get { return false; }
    }

    public int Execute(IHostCommandLine commandLine, IMessageWriter messageWriter)
    {
      // GetServiceStatus returns false only when the service is not installed, which maps to
      // CANT_EXEC_COMMAND; otherwise the status has already been written.
      if (!RemoteCoverageServerWinServiceController.GetServiceStatus(messageWriter))
        return ErrorCode.CANT_EXEC_COMMAND.AsInt32();
      return ErrorCode.NORMAL_RUN.AsInt32();
    }

    public static readonly GetServiceStatusCommand Instance = new GetServiceStatusCommand();
  }
}
