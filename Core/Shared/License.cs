using System.Collections.Generic;

namespace JetBrains.dotCover.Shared.License
{
  /// <summary>
  /// A licensed entity of the product: an entry point names the signatures that it accepts.
  /// </summary>
  public abstract class LiberalDotCoverLicensedEntity
  {
    public abstract IEnumerable<string> Signatures { get; }
  }
}
