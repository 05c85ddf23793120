// Part of the stand-in for the vendor's JetBrains.Common.WCF: Mono's net.tcp hosts cannot share a
// port (each opens a socket of its own), so one router owns the port and passes connections on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Common.WCF.Host
{
  /// <summary>
  /// Listens on a public port and hands each connection to the loopback port of the host serving
  /// its path: a net.tcp connection by the via of its preamble, an HTTP one (WSDL pages) by its
  /// request line. The public port listens on every address (as net.tcp's default host name
  /// comparison does), or on the one address that the base address names.
  /// </summary>
  internal sealed class PortRouter
  {
    private static readonly ILogger ourLogger = Logger.GetLogger(typeof(PortRouter));
    private static readonly Dictionary<int, PortRouter> ourRouters = new Dictionary<int, PortRouter>();
    private readonly Dictionary<string, int> myRoutes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
    private readonly TcpListener myListener;
    private readonly int myPort;
    private int myUsers;

    private PortRouter(Uri address)
    {
      myPort = address.Port;
      myListener = new TcpListener(IPAddress.TryParse(address.Host, out var ip) ? ip : IPAddress.Any, myPort);
      myListener.Start();
      new Thread(() => Accept(myListener)) { IsBackground = true, Name = "PortRouter:" + myPort }.Start();
    }

    /// <summary>The router of the address's port, opened on first use; fails when the port is taken.</summary>
    public static PortRouter Acquire(Uri address)
    {
      lock (ourRouters)
      {
        if (!ourRouters.TryGetValue(address.Port, out var router))
          ourRouters[address.Port] = router = new PortRouter(address);
        router.myUsers++;
        return router;
      }
    }

    public void Release()
    {
      lock (ourRouters)
      {
        if (--myUsers > 0)
          return;
        ourRouters.Remove(myPort);
        myListener.Stop();
      }
    }

    /// <summary>A free loopback address for the host of the path, to which its connections go.</summary>
    public Uri AddRoute(string scheme, string path)
    {
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      var port = ((IPEndPoint) probe.LocalEndpoint).Port;
      probe.Stop();
      lock (myRoutes)
        myRoutes[scheme + ":" + path] = port;
      return new Uri($"{scheme}://127.0.0.1:{port}/{path}");
    }

    public void RemoveRoute(string scheme, string path)
    {
      lock (myRoutes)
        myRoutes.Remove(scheme + ":" + path);
    }

    private void Accept(TcpListener listener)
    {
      while (true)
      {
        TcpClient client;
        try { client = listener.AcceptTcpClient(); }
        catch (Exception) { return; } // stopped
        new Thread(() => Forward(client)) { IsBackground = true }.Start();
      }
    }

    private void Forward(TcpClient client)
    {
      try
      {
        var stream = client.GetStream();
        var head = new MemoryStream();
        var isNetTcp = ReadByte(stream, head) == 0;
        var path = isNetTcp ? ReadVia(stream, head) : ReadHttpHead(stream, head);
        int port;
        lock (myRoutes)
          port = FindRoute(isNetTcp ? "net.tcp" : "http", path);
        var target = new TcpClient();
        target.Connect(IPAddress.Loopback, port);
        string clientHost = null;
        if (!isNetTcp)
          head = new MemoryStream(RewriteHttpHead(head.ToArray(), port, out clientHost));
        head.WriteTo(target.GetStream());
        var response = isNetTcp ? Pump(target, client) : PumpHttpResponse(target, client, "127.0.0.1:" + port, clientHost ?? client.Client.LocalEndPoint.ToString());
        Task.WhenAll(Pump(client, target), response).ContinueWith(_ =>
        {
          client.Close();
          target.Close();
        });
      }
      catch (Exception e)
      {
        ourLogger.Warn("Connection to port {0} dropped: {1}", myPort, e.Message);
        client.Close();
      }
    }

    private int FindRoute(string scheme, string path)
    {
      // The longest registered path that is the path or a folder of it.
      foreach (var candidate in myRoutes.Keys.Where(key => key.StartsWith(scheme + ":")).OrderByDescending(key => key.Length))
      {
        var routed = candidate.Substring(scheme.Length + 1);
        if (path.Equals(routed, StringComparison.OrdinalIgnoreCase) || path.StartsWith(routed + "/", StringComparison.OrdinalIgnoreCase))
          return myRoutes[candidate];
      }
      throw new System.ServiceModel.EndpointNotFoundException($"No service at '{path}'");
    }

    private static async Task Pump(TcpClient from, TcpClient to)
    {
      try
      {
        await from.GetStream().CopyToAsync(to.GetStream());
        to.Client.Shutdown(SocketShutdown.Send);
      }
      catch (Exception)
      {
        from.Close();
        to.Close();
      }
    }

    /// <summary>
    /// Passes on an HTTP response whole (one a connection), with the host's own address in its links
    /// (a WSDL page's schema locations) replaced by the one the client asked on.
    /// </summary>
    private static async Task PumpHttpResponse(TcpClient from, TcpClient to, string hostAddress, string clientAddress)
    {
      try
      {
        var response = new MemoryStream();
        await from.GetStream().CopyToAsync(response);
        var text = Encoding.UTF8.GetString(response.ToArray());
        var headLength = text.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4;
        var body = Encoding.UTF8.GetBytes(text.Substring(headLength).Replace("//" + hostAddress + "/", "//" + clientAddress + "/"));
        var head = Encoding.ASCII.GetBytes(Regex.Replace(text.Substring(0, headLength), @"(?im)^Content-Length:.*$", "Content-Length: " + body.Length + "\r"));
        await to.GetStream().WriteAsync(head, 0, head.Length);
        await to.GetStream().WriteAsync(body, 0, body.Length);
        to.Client.Shutdown(SocketShutdown.Send);
      }
      catch (Exception)
      {
        from.Close();
        to.Close();
      }
    }

    private static int ReadByte(Stream stream, Stream copy)
    {
      var b = stream.ReadByte();
      if (b < 0)
        throw new EndOfStreamException();
      copy.WriteByte((byte) b);
      return b;
    }

    /// <summary>Reads the preamble up to its via (version and mode records, then the via record); the result is the via's path.</summary>
    private static string ReadVia(Stream stream, Stream copy)
    {
      for (var i = 0; i < 4; i++)
        ReadByte(stream, copy);
      if (ReadByte(stream, copy) != 2)
        throw new InvalidDataException("No via in the net.tcp preamble");
      int length = 0, shift = 0, b;
      do
      {
        b = ReadByte(stream, copy);
        length |= (b & 0x7F) << shift;
        shift += 7;
      } while ((b & 0x80) != 0);
      var via = new byte[length];
      for (var i = 0; i < length; i++)
        via[i] = (byte) ReadByte(stream, copy);
      return PathOf(new Uri(Encoding.UTF8.GetString(via)));
    }

    /// <summary>Reads the request line and the headers; the result is the request's path.</summary>
    private static string ReadHttpHead(Stream stream, MemoryStream copy)
    {
      // The last four bytes read, until they are the blank line that ends the headers.
      for (var last = 0; last != 0x0D0A0D0A; last = (last << 8) | ReadByte(stream, copy))
        if (copy.Length > 65536)
          throw new InvalidDataException("HTTP headers too long");
      var requestLine = Encoding.ASCII.GetString(copy.ToArray()).Split('\r')[0].Split(' ');
      if (requestLine.Length < 2)
        throw new InvalidDataException("Not an HTTP request");
      return PathOf(new Uri(new Uri("http://host/"), requestLine[1]));
    }

    private static string PathOf(Uri uri) => Uri.UnescapeDataString(uri.AbsolutePath).Trim('/');

    /// <summary>
    /// The host's HTTP listener takes requests for its own host only; one request a connection keeps
    /// every request on its route. The result's clientHost is the host the client asked for, if it named one.
    /// </summary>
    private static byte[] RewriteHttpHead(byte[] head, int port, out string clientHost)
    {
      var all = Encoding.ASCII.GetString(head).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
      clientHost = all.Where(line => line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase)).Select(line => line.Substring(5).Trim()).FirstOrDefault();
      var lines = all.Where(line => !line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase) && !line.StartsWith("Connection:", StringComparison.OrdinalIgnoreCase))
        .Concat(new[] { "Host: 127.0.0.1:" + port, "Connection: close", "", "" });
      return Encoding.ASCII.GetBytes(string.Join("\r\n", lines));
    }
  }
}
