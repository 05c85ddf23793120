/*
 * Zone marker that requires the dotCover client core, data access and embedded workspace zones for
 * this namespace's components.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.dotCover.ClientCore;
using JetBrains.dotCover.ClientCore.Workspaces;
using JetBrains.dotCover.DataAccess;

namespace JetBrains.dotCover.ConsoleRunner.Backend
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<IDotCoverClientCoreZone>, IRequire<IDotCoverDataAccessZone>, IRequire<IDotCoverEmbeddedWorkspaceZone>
  {
  }
}
