/*
 * Declares that components in this namespace require the dotCover core and data-access zones.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.dotCover.Core;
using JetBrains.dotCover.DataAccess;


namespace JetBrains.dotCover.RemoteCoverageServer.Backend
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<IDotCoverCoreZone>, IRequire<IDotCoverDataAccessZone>
  {
  }
}
