/*
 * Contract for a server command. It has a full and a short name, a flag for elevated privileges,
 * and Execute, which returns an integer exit code.
 */
using JetBrains.Application.Hosting;
using JetBrains.dotCover.RemoteCoverageServer.Infrastructure;

namespace JetBrains.dotCover.RemoteCoverageServer.Commands
{
  internal interface IRemoteCoverageServerCommand
  {
    string Name { get; }
    string ShortName { get; }
    bool RequiresElevatedPrivileges { get; }
    int Execute(IHostCommandLine commandLine, IMessageWriter messageWriter);
  }
}
