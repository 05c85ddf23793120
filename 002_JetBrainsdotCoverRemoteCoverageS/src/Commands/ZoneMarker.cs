/*
 * Marks the Commands namespace as a zone that needs the dotCover core and product zones.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.dotCover.Core;
using JetBrains.dotCover.Resources;

namespace JetBrains.dotCover.RemoteCoverageServer.Commands
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<IDotCoverCoreZone>, IRequire<IDotCoverProductZone>
  {
  }
}
