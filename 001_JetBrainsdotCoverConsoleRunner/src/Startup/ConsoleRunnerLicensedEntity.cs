/*
 * Environment component that extends the licensed-entity base by supplying a single signature
 * string.
 */
using System.Collections.Generic;
using JetBrains.Application.Environment;
using JetBrains.dotCover.Shared.License;

namespace JetBrains.dotCover.ConsoleRunner.Startup
{
  [EnvironmentComponent]
  internal class ConsoleRunnerLicensedEntity : LiberalDotCoverLicensedEntity
  {
    public override IEnumerable<string> Signatures =>
      new[] {"IhttD6Wccm4fyWkT7Eb/89S2DxpI7fRA"};
  }
}
