/*
 * Builds a net.tcp address from this machine's DNS host name and the given port.
 */
using System.Net;

namespace JetBrains.dotCover.RemoteCoverageServer.Config
{
  internal static class RemoteCoverageServerAddressBuilder
  {
    public static string GetServerAddress(int portNumber)
    {
      return string.Format("net.tcp://{0}:{1}", Dns.GetHostName(), portNumber);
    }
  }
}
