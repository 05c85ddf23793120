/*
 * Zone activator that enables the core, embedded local workspace and data access zones.
 * ActivatorEnabled always returns true, so these zones are not switched on conditionally.
 */
using JetBrains.Application.Environment;
using JetBrains.dotCover.Core;
using JetBrains.dotCover.Core.Workspaces;
using JetBrains.dotCover.DataAccess;

namespace JetBrains.dotCover.ConsoleRunner.Startup
{
  [ZoneActivator]
  internal class ConsoleRunnerZonesActivator : IActivate<IDotCoverCoreZone>, IActivate<IDotCoverEmbeddedLocalWorkspaceZone>, IActivate<IDotCoverDataAccessZone>
  {
    public bool ActivatorEnabled() => true;
  }
}
