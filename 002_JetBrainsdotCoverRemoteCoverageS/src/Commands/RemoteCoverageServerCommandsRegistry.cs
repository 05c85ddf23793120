/*
 * Static, ordered list of the command singletons kept in one place. A command's Instance must
 * appear here to belong to this set.
 */
using System.Collections.Generic;

namespace JetBrains.dotCover.RemoteCoverageServer.Commands
{
  internal static class RemoteCoverageServerCommandsRegistry
  {
    public static readonly IEnumerable<IRemoteCoverageServerCommand> Commands = new IRemoteCoverageServerCommand[]
      {
        HelpCommand.Instance,
        RunCommand.Instance,
        InstallServiceCommand.Instance,
        UninstallServiceCommand.Instance,
        StartServiceCommand.Instance,
        StopServiceCommand.Instance,
        GetServiceStatusCommand.Instance,
      };
  }
}
