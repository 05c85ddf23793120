/*
 * Registers this server's licensed entity as an environment component; it derives from the liberal
 * dotCover entity and exposes two fixed signature strings.
 */
using System.Collections.Generic;
using JetBrains.Application.Environment;
using JetBrains.dotCover.Shared.License;

namespace JetBrains.dotCover.RemoteCoverageServer.Startup
{
  [EnvironmentComponent]
  internal class RemoteCoverageServerLicensedEntity : LiberalDotCoverLicensedEntity
  {
    public override IEnumerable<string> Signatures
    {
      get { return new[] { "KivmhOFfB6S49cjvNo/ljRKcT7p+sDCA", "GY09GxBZvz5DdHL6IVycN/HZkUFn04Vi" }; }
    }
  }
}
