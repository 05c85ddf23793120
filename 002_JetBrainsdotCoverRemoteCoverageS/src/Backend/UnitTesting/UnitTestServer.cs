/*
 * Registers the unit test server as a shell component, passing the lifetime, a logger, the task
 * scheduler from the shell locks and the channel protocol to UnitTestServerBase.
 */
using JetBrains.Application;
using JetBrains.Application.Threading;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.ReSharper.TaskRunnerFramework;
using JetBrains.ReSharper.UnitTestFramework;
using JetBrains.DataFlow;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend.UnitTesting
{
  [ShellComponent]
  internal class UnitTestServer : UnitTestServerBase
  {
    public UnitTestServer(Lifetime lifetime, IRemoteChannelProtocol remoteChannelProtocol, IShellLocks shellLocks, ILoggerProvider loggerProvider) 
      : base(lifetime, loggerProvider.GetLogger(typeof(UnitTestServer)), shellLocks.Tasks, remoteChannelProtocol)
    {
    }
  }
}
