/*
 * Uninstalls the Windows service through the service controller and maps its boolean result to
 * NORMAL_RUN or CANT_EXEC_COMMAND. It ignores the command line and catches no exceptions, so they
 * reach the caller.
 */
using JetBrains.Application.Hosting;
using JetBrains.dotCover.RemoteCoverageServer.Infrastructure;
using JetBrains.dotCover.RemoteCoverageServer.WinService;

namespace JetBrains.dotCover.RemoteCoverageServer.Commands
{
  internal class UninstallServiceCommand : IRemoteCoverageServerCommand
  {
    public static readonly UninstallServiceCommand Instance = new UninstallServiceCommand();

    private UninstallServiceCommand()
    {}


    #region IRemoteCoverageServerCommand members

    public string Name
    {
      get { return "uninstall"; }
    }


    public string ShortName
    {
      get { return "u"; }
    }


    public bool RequiresElevatedPrivileges
    {
      get { return true; }
    }


    public int Execute(IHostCommandLine commandLine, IMessageWriter messageWriter)
    {
      return RemoteCoverageServerWinServiceController.UninstallService(messageWriter) ? ErrorCode.NORMAL_RUN.AsInt32() : ErrorCode.CANT_EXEC_COMMAND.AsInt32();
    }

    #endregion
  }
}
