/*
 * Stops the Windows service through the service controller and maps its boolean result to
 * NORMAL_RUN or CANT_EXEC_COMMAND. Unlike the start command, it ignores the command line and
 * catches no exceptions, so they reach the caller.
 */
using JetBrains.Application.Hosting;
using JetBrains.dotCover.RemoteCoverageServer.Infrastructure;
using JetBrains.dotCover.RemoteCoverageServer.WinService;


namespace JetBrains.dotCover.RemoteCoverageServer.Commands
{
  internal class StopServiceCommand : IRemoteCoverageServerCommand
  {
    public static readonly StopServiceCommand Instance = new StopServiceCommand();

    private StopServiceCommand()
    {}


    #region IRemoteCoverageServerCommand members

    public string Name
    {
      get { return "stop"; }
    }


    public string ShortName
    {
      get { return "stop"; }
    }


    public bool RequiresElevatedPrivileges
    {
      get { return true; }
    }


    public int Execute(IHostCommandLine commandLine, IMessageWriter messageWriter)
    {
      return RemoteCoverageServerWinServiceController.StopService(messageWriter) ? ErrorCode.NORMAL_RUN.AsInt32() : ErrorCode.CANT_EXEC_COMMAND.AsInt32();
    }

    #endregion
  }
}
