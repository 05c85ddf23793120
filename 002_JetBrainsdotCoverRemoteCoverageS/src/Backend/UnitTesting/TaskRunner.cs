/*
 * Exposes TaskRunnerBase as a shell component, adding no behavior beyond passing the unit test
 * server to its base.
 */
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.ReSharper.UnitTestFramework;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend.UnitTesting
{
  [ShellComponent]
  public class TaskRunner : TaskRunnerBase
  {
    /// <summary>
    /// The server is annotated as non-null and goes straight to the base constructor.
    /// </summary>
    public TaskRunner([NotNull] IUnitTestServer unitTestServer) 
      : base(unitTestServer)
    {
    }
  }
}
