// Stand-in for the vendor's JetBrains.ReSharper.TaskRunnerFramework and .UnitTestFramework: the
// channel over which a unit-test task-runner process talks to the server, its packets, and the
// server that accepts such channels. A packet is one XML element, framed as BinaryWriter writes a
// string (length-prefixed UTF-8), both ways.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.Threading.Tasks;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.ReSharper.TaskRunnerFramework
{
  /// <summary>A task of a test run, as the task runner reports it.</summary>
  public class RemoteTask { }

  public interface IRemoteChannel
  {
    /// <summary>Values kept with the channel by name; null for a name not set.</summary>
    object this[string key] { get; set; }

    void OnFinish(Action action);

    void SendPacket(string packet);
  }

  public interface ITaskRunnerPacketHandler
  {
    string PacketName { get; }

    void Accept(RemoteTask remoteTask, IDictionary<string, string> attributes, XmlReader reader, IRemoteChannel remoteChannel);
  }

  public interface IRemoteChannelMessageListener
  {
    void OnPacket(XmlReader reader, IRemoteChannel remoteChannel);
    void OnError(Exception exception);
  }

  public interface IRemoteChannelProtocol
  {
    IRemoteChannel CreateChannel(Socket clientSocket);
    void OnError(Exception exception);
  }

  public class PacketData
  {
    public PacketData(RemoteTask remoteTask, IDictionary<string, string> attributes)
    {
      RemoteTask = remoteTask;
      Attributes = attributes;
    }

    public RemoteTask RemoteTask { get; }
    public IDictionary<string, string> Attributes { get; }
  }

  /// <summary>Reads a packet element's attributes; the packet carries no task here.</summary>
  public class PacketReader
  {
    public PacketData ReadPacket(XmlReader reader)
    {
      reader.MoveToContent();
      var attributes = new Dictionary<string, string>();
      if (reader.MoveToFirstAttribute())
        do attributes[reader.Name] = reader.Value; while (reader.MoveToNextAttribute());
      return new PacketData(null, attributes);
    }
  }

  /// <summary>
  /// The channel over one task runner's socket; once started (after the protocol has set its
  /// values), reads its packets until the socket closes.
  /// </summary>
  public class RemoteChannel : IRemoteChannel
  {
    private readonly Dictionary<string, object> myValues = new Dictionary<string, object>();
    private readonly List<Action> myOnFinish = new List<Action>();
    private readonly Socket mySocket;
    private readonly BinaryWriter myWriter;
    private readonly Thread myReading;

    public RemoteChannel(Socket socket, IRemoteChannelMessageListener listener)
    {
      mySocket = socket;
      var stream = new NetworkStream(socket, true);
      myWriter = new BinaryWriter(stream, Encoding.UTF8);
      myReading = new Thread(() => Read(new BinaryReader(stream, Encoding.UTF8), listener)) { IsBackground = true, Name = "Task runner channel" };
    }

    internal void Start() => myReading.Start();

    public object this[string key]
    {
      get { lock (myValues) return myValues.TryGetValue(key, out var value) ? value : null; }
      set { lock (myValues) myValues[key] = value; }
    }

    public void OnFinish(Action action)
    {
      lock (myOnFinish) myOnFinish.Add(action);
    }

    public void SendPacket(string packet)
    {
      lock (myWriter)
      {
        myWriter.Write(packet);
        myWriter.Flush();
      }
    }

    private void Read(BinaryReader reader, IRemoteChannelMessageListener listener)
    {
      try
      {
        while (true)
        {
          var packet = reader.ReadString();
          using (var xml = XmlReader.Create(new StringReader(packet)))
            listener.OnPacket(xml, this);
        }
      }
      catch (Exception e) when (e is IOException || e is ObjectDisposedException) { } // closed
      catch (Exception e) { listener.OnError(e); }
      finally
      {
        mySocket.Close();
        List<Action> actions;
        lock (myOnFinish) actions = new List<Action>(myOnFinish);
        foreach (var action in actions)
          try { action(); } catch (Exception e) { listener.OnError(e); }
      }
    }
  }
}

namespace JetBrains.ReSharper.UnitTestFramework
{
  using JetBrains.ReSharper.TaskRunnerFramework;

  [ZoneDefinition] public interface IUnitTestingZone : IZone { }

  public interface IUnitTestServer { }

  /// <summary>Accepts the task runners' connections and makes a channel of each through the protocol.</summary>
  public abstract class UnitTestServerBase : IUnitTestServer
  {
    private readonly TcpListener myListener = new TcpListener(System.Net.IPAddress.Loopback, 0);

    /// <summary>Listens on a free loopback port until the lifetime ends.</summary>
    protected UnitTestServerBase(Lifetime lifetime, ILogger logger, ITaskHost tasks, IRemoteChannelProtocol protocol)
    {
      myListener.Start();
      lifetime.OnTermination(myListener.Stop);
      PortNumber = ((System.Net.IPEndPoint) myListener.LocalEndpoint).Port;
      tasks.Factory.StartNew(() =>
      {
        while (true)
        {
          Socket socket;
          try { socket = myListener.AcceptSocket(); }
          catch (Exception) { return; } // stopped
          try { ((RemoteChannel) protocol.CreateChannel(socket)).Start(); }
          catch (Exception e) { protocol.OnError(e); socket.Close(); }
        }
      }, System.Threading.Tasks.TaskCreationOptions.LongRunning);
    }

    /// <summary>The loopback port that task runners connect to.</summary>
    public int PortNumber { get; }
  }

  public abstract class TaskRunnerBase
  {
    protected TaskRunnerBase(IUnitTestServer unitTestServer) { }
  }
}
