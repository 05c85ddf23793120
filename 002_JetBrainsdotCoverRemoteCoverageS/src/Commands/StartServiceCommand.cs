/*
 * Starts the installed Windows service through the service controller. It passes along the
 * update-check opt-out when the user gave it on this command line. The controller's boolean result
 * becomes NORMAL_RUN or CANT_EXEC_COMMAND. An exception is written out, the user is pointed to the
 * application event log, and CANT_EXEC_COMMAND is returned.
 */
using System;
using System.Collections.Generic;
using JetBrains.Application.Hosting;
using JetBrains.dotCover.RemoteCoverageServer.Infrastructure;
using JetBrains.dotCover.RemoteCoverageServer.WinService;

namespace JetBrains.dotCover.RemoteCoverageServer.Commands
{
  internal class StartServiceCommand : IRemoteCoverageServerCommand
  {
    public static readonly StartServiceCommand Instance = new StartServiceCommand();

    private StartServiceCommand()
    {}


    #region IRemoteCoverageServerCommand members

    public string Name
    {
      get { return "start"; }
    }


    public string ShortName
    {
      get { return "start"; }
    }


    public bool RequiresElevatedPrivileges
    {
      // Controlling a Windows service needs administrator rights.
      get { return true; }
    }


    public int Execute(IHostCommandLine commandLine, IMessageWriter messageWriter)
    {
      try
      {
        var serviceArguments = new List<string>();

        if (commandLine.IsKeyDefined(RemoteCoverageServerUpdatesChecker.NoCheckForUpdatesParameter))
        {
          // Rebuilt as "/name" so the flag reaches the service process as a start argument.
          serviceArguments.Add(String.Format("/{0}", RemoteCoverageServerUpdatesChecker.NoCheckForUpdatesParameter));
        }

        return RemoteCoverageServerWinServiceController.StartService(messageWriter, serviceArguments.ToArray()) ? ErrorCode.NORMAL_RUN.AsInt32() : ErrorCode.CANT_EXEC_COMMAND.AsInt32();
      }
      catch (Exception e)
      {
        messageWriter.WriteInternalException(e);
        messageWriter.WriteInteractiveUserMessage("Failed to start service: {0}.", e.Message);
        messageWriter.WriteInteractiveUserMessage("Please try to see the application event log for more details.");
        return ErrorCode.CANT_EXEC_COMMAND.AsInt32();
      }
    }

    #endregion
  }
}
