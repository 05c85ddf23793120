// Stand-in for the vendor's JetBrains.Rd.Impl.SocketWire (rd-net): a TCP wire that carries
// length-prefixed frames; the server listens on a port, the client connects (and reconnects) to it.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;

namespace JetBrains.Rd.Impl
{
  public abstract class SocketWire
  {
    protected readonly Lifetime myLifetime;
    private Action<Connection> myOnConnected;
    private Action<Connection> myOnDisconnected;
    private Action<Connection, byte[]> myOnReceived;

    /// <summary>The protocol dispatches frames to its own scheduler, so the wire keeps none.</summary>
    protected SocketWire(Lifetime lifetime, IScheduler scheduler)
    {
      myLifetime = lifetime;
    }

    /// <summary>The wire starts listening or connecting once its protocol has subscribed.</summary>
    internal void Advise(
      Action<Connection> onConnected, Action<Connection> onDisconnected, Action<Connection, byte[]> onReceived)
    {
      myOnConnected = onConnected;
      myOnDisconnected = onDisconnected;
      myOnReceived = onReceived;
      Start();
    }

    protected abstract void Start();

    protected static void StartThread(string name, ThreadStart body)
    {
      new Thread(body) { Name = name, IsBackground = true }.Start();
    }

    /// <summary>Reads frames until the socket closes or the lifetime ends.</summary>
    protected void Serve(Socket socket)
    {
      var connection = new Connection(socket);
      myLifetime.OnTermination(connection.Close);
      try
      {
        myOnConnected(connection);
        byte[] frame;
        while ((frame = connection.Receive()) != null)
          myOnReceived(connection, frame);
      }
      catch (Exception e)
      {
        if (myLifetime.IsAlive)
          Trace.WriteLine("SocketWire: connection dropped: " + e.Message);
      }
      finally
      {
        connection.Close();
        myOnDisconnected(connection);
      }
    }

    public sealed class Connection
    {
      private readonly NetworkStream myStream;
      private readonly object mySendLock = new object();

      internal Connection(Socket socket)
      {
        socket.NoDelay = true;
        myStream = new NetworkStream(socket, true);
      }

      internal void Send(byte[] frame)
      {
        var buffer = new byte[frame.Length + 4];
        BitConverter.GetBytes(frame.Length).CopyTo(buffer, 0);
        frame.CopyTo(buffer, 4);
        lock (mySendLock)
          myStream.Write(buffer, 0, buffer.Length);
      }

      /// <summary>Returns null when the other side has closed the connection.</summary>
      internal byte[] Receive()
      {
        var header = ReadExactly(4);
        if (header == null)
          return null;
        var length = BitConverter.ToInt32(header, 0);
        if (length < 0)
          throw new InvalidDataException("Bad frame length: " + length);
        return ReadExactly(length) ?? throw new EndOfStreamException();
      }

      internal void Close() => myStream.Dispose();

      private byte[] ReadExactly(int count)
      {
        var buffer = new byte[count];
        for (var read = 0; read < count;)
        {
          var n = myStream.Read(buffer, read, count - read);
          if (n == 0)
            return null;
          read += n;
        }
        return buffer;
      }
    }

    /// <summary>Listens on the given endpoint, or on a free loopback port when it is null.</summary>
    public sealed class Server : SocketWire
    {
      private readonly TcpListener myListener;

      public Server(Lifetime lifetime, IScheduler scheduler, IPEndPoint endpoint = null) : base(lifetime, scheduler)
      {
        myListener = new TcpListener(endpoint ?? new IPEndPoint(IPAddress.Loopback, 0));
        myListener.Start();
        Port = ((IPEndPoint) myListener.LocalEndpoint).Port;
        lifetime.OnTermination(() => myListener.Stop());
      }

      public int Port { get; }

      protected override void Start() => StartThread("SocketWire.Server:" + Port, AcceptLoop);

      private void AcceptLoop()
      {
        while (myLifetime.IsAlive)
        {
          Socket socket;
          try
          {
            socket = myListener.AcceptSocket();
          }
          catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
          {
            return;
          }
          StartThread("SocketWire.Server:" + Port + " connection", () => Serve(socket));
        }
      }
    }

    /// <summary>Connects to the endpoint, retrying every 100 ms while the lifetime lasts.</summary>
    public sealed class Client : SocketWire
    {
      private readonly IPEndPoint myEndpoint;

      public Client(Lifetime lifetime, IScheduler scheduler, IPEndPoint endpoint) : base(lifetime, scheduler)
      {
        myEndpoint = endpoint;
      }

      protected override void Start() => StartThread("SocketWire.Client:" + myEndpoint.Port, ConnectLoop);

      private void ConnectLoop()
      {
        while (myLifetime.IsAlive)
        {
          var socket = new Socket(myEndpoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
          try
          {
            socket.Connect(myEndpoint);
          }
          catch (SocketException)
          {
            socket.Close();
            Thread.Sleep(100);
            continue;
          }
          Serve(socket);
          Thread.Sleep(100);
        }
      }
    }
  }
}
