/*
 * Marks this assembly's zone as requiring the remote coverage server entry-point zone.
 */
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.dotCover.RemoteCoverageServer
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<IRemoteCoverageServerEntryPointEnvZone>
  {
  }
}
