/*
 * Always-enabled zone activator that turns on the dotCover core and data access zones for this
 * server.
 */
using JetBrains.Application.Environment;
using JetBrains.dotCover.Core;
using JetBrains.dotCover.DataAccess;

namespace JetBrains.dotCover.RemoteCoverageServer.Startup
{
  [ZoneActivator]
  internal class RemoteCoverageServerZonesActivator : IActivate<IDotCoverCoreZone>, IActivate<IDotCoverDataAccessZone>
  {
    public bool ActivatorEnabled()
    {
      return true;
    }
  }
}
