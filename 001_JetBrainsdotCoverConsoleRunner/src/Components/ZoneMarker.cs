/*
 * Declares the zone marker for this namespace, based on the dotCover core marker and requiring the
 * console runner zone.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.dotCover.Core;
using JetBrains.dotCover.Zones;

namespace JetBrains.dotCover.ConsoleRunner.Components
{
  [ZoneMarker]
  public class ZoneMarker : DotCoverCoreZoneMarkerBase, IRequire<IConsoleRunnerZone>
  {
  }
}
