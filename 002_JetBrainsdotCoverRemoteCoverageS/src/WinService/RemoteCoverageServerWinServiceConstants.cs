/*
 * Strings for registering the server as a Windows service: the short service name, the display
 * name shown to users, and the service description.
 */
namespace JetBrains.dotCover.RemoteCoverageServer.WinService
{
  public static class RemoteCoverageServerWinServiceConstants
  {
    public const string ServiceName = "dotCoverRCS";
    public const string ServiceDisplayName = "Examplesoft dotCover Remote Coverage Server";
    public const string ServiceDescription = "Runs tests, performs coverage analysis, hosts coverage results";
  }
}
