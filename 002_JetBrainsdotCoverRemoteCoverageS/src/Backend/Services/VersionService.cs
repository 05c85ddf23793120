/*
 * Answers version requests with the product version from the build constants, in its string form.
 */
using JetBrains.dotCover.RemoteCoverageServer.Api;
using JetBrains.dotCover.Shared.BuildScript;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend.Services
{
  /// <summary>Tells clients the server's product version.</summary>
  internal class VersionService : IVersionService
  {
    public string GetVersion() => DotCoverBuildConstants.ProductVersion.ToString();
  }
}
