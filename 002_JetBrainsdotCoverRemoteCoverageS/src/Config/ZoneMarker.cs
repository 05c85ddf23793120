using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.dotCover.Core;
using JetBrains.dotCover.DataAccess;


namespace JetBrains.dotCover.RemoteCoverageServer.Config
{
  /// <summary>
  /// Loads this assembly's components only where the core and data access zones are also present.
  /// </summary>
  [ZoneMarker]
  public class ZoneMarker : IRequire<IDotCoverCoreZone>, IRequire<IDotCoverDataAccessZone>
  {
  }
}
