// Stand-in for the vendor's JetBrains.Rd protocol and identities (rd-net): binds [RdExt]
// implementations, connects [RdRpc] proxies to them, and carries their calls as frames on the wire.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Collections.Viewable;
using JetBrains.Lifetimes;
using JetBrains.Rd.Base;
using JetBrains.Rd.Reflection;

namespace JetBrains.Rd
{
  public enum IdKind
  {
    Client,
    Server
  }
}

namespace JetBrains.Rd.Impl
{
  public sealed class Identities
  {
    private int myNext;

    /// <summary>Client ids are odd and server ids even, so the two sides never issue the same one.</summary>
    public Identities(IdKind kind)
    {
      myNext = kind == IdKind.Client ? 1 : 2;
    }

    internal int Next() => Interlocked.Add(ref myNext, 2) - 2;
  }

  /// <summary>
  /// Frames: Hello(protocol, ext) asks for an ext, Ready(ext) says it is bound, Call(id, ext, method,
  /// args) runs a method on the server's scheduler, Reply(id, ok, result or error) completes the call.
  /// </summary>
  public sealed class Protocol
  {
    private enum MessageKind : byte { Hello, Ready, Call, Reply }

    private readonly string myName;
    private readonly Serializers mySerializers;
    private readonly Identities myIdentities;
    private readonly IScheduler myScheduler;
    private readonly object myLock = new object();
    private readonly Dictionary<string, BoundExt> myBound = new Dictionary<string, BoundExt>();
    private readonly List<KeyValuePair<SocketWire.Connection, string>> myWaitingHellos =
      new List<KeyValuePair<SocketWire.Connection, string>>();
    private readonly List<RdProxyBase> myProxies = new List<RdProxyBase>();
    private readonly Dictionary<int, PendingCall> myPending = new Dictionary<int, PendingCall>();
    private SocketWire.Connection myConnection;

    /// <summary>
    /// The lifetime argument is not used, so nothing here ends when it ends; rd-net's protocol ties
    /// its state to this lifetime.
    /// </summary>
    public Protocol(
      string name, Serializers serializers, Identities identities, IScheduler scheduler, SocketWire wire, Lifetime lifetime)
    {
      myName = name;
      mySerializers = serializers;
      myIdentities = identities;
      myScheduler = scheduler;
      wire.Advise(OnConnected, OnDisconnected, (connection, frame) => myScheduler.Queue(() => OnReceived(connection, frame)));
    }

    internal static string MethodKey(MethodInfo method) => method.Name + "/" + method.GetParameters().Length;

    internal static Type GetResultType(Type taskType)
      => taskType.IsGenericType && taskType.GetGenericTypeDefinition() == typeof(Task<>) ? taskType.GetGenericArguments()[0] : null;

    internal void AddProxy(Lifetime lifetime, RdProxyBase proxy)
    {
      SocketWire.Connection connection;
      lock (myLock)
      {
        myProxies.Add(proxy);
        connection = myConnection;
      }
      lifetime.OnTermination(() => { lock (myLock) myProxies.Remove(proxy); });
      if (connection != null)
        SendHello(connection, proxy);
    }

    internal void Bind(Lifetime lifetime, object instance, IEnumerable<Type> rpcInterfaces)
    {
      var exts = rpcInterfaces.Select(rpc => new BoundExt(instance, rpc)).ToList();
      if (exts.Count == 0)
        throw new InvalidOperationException(instance.GetType() + " implements no [RdRpc] interface");
      List<KeyValuePair<SocketWire.Connection, string>> answered;
      lock (myLock)
      {
        foreach (var ext in exts)
          myBound[ext.Name] = ext;
        answered = myWaitingHellos.Where(hello => myBound.ContainsKey(hello.Value)).ToList();
        myWaitingHellos.RemoveAll(answered.Contains);
      }
      lifetime.OnTermination(() => { lock (myLock) exts.ForEach(ext => myBound.Remove(ext.Name)); });
      foreach (var hello in answered)
        AnswerHello(hello.Key, hello.Value);
    }

    internal Task Call(string extName, MethodInfo method, object[] args)
    {
      var pending = PendingCall.Create(GetResultType(method.ReturnType));
      var id = myIdentities.Next();
      byte[] frame;
      try
      {
        var parameters = method.GetParameters();
        frame = Frame(MessageKind.Call, writer =>
        {
          writer.Write(id);
          writer.Write(extName);
          writer.Write(MethodKey(method));
          for (var i = 0; i < parameters.Length; i++)
            mySerializers.Write(writer, parameters[i].ParameterType, args[i]);
        });
      }
      catch (Exception e)
      {
        pending.Fail(e);
        return pending.Task;
      }

      SocketWire.Connection connection;
      lock (myLock)
      {
        connection = myConnection;
        if (connection != null)
          myPending[id] = pending;
      }
      if (connection == null)
        pending.Fail(new InvalidOperationException($"Protocol '{myName}' is not connected, can't call {method.Name}"));
      else if (!TrySend(connection, frame))
      {
        lock (myLock)
          myPending.Remove(id);
        pending.Fail(new IOException($"Failed to send call {method.Name}"));
      }
      return pending.Task;
    }

    private void OnConnected(SocketWire.Connection connection)
    {
      List<RdProxyBase> proxies;
      lock (myLock)
      {
        myConnection = connection;
        proxies = myProxies.ToList();
      }
      foreach (var proxy in proxies)
        SendHello(connection, proxy);
    }

    private void OnDisconnected(SocketWire.Connection connection)
    {
      List<PendingCall> failed;
      List<RdProxyBase> proxies;
      lock (myLock)
      {
        myWaitingHellos.RemoveAll(hello => hello.Key == connection);
        if (myConnection != connection)
          return;
        myConnection = null;
        failed = myPending.Values.ToList();
        myPending.Clear();
        proxies = myProxies.ToList();
      }
      foreach (var proxy in proxies)
        proxy.Connected.Value = false;
      foreach (var call in failed)
        call.Fail(new IOException($"Protocol '{myName}': connection lost"));
    }

    private void OnReceived(SocketWire.Connection connection, byte[] frame)
    {
      try
      {
        using (var reader = new BinaryReader(new MemoryStream(frame), Encoding.UTF8))
        {
          switch ((MessageKind) reader.ReadByte())
          {
            case MessageKind.Hello:
              if (reader.ReadString() == myName)
                OnHello(connection, reader.ReadString());
              break;
            case MessageKind.Ready:
              var name = reader.ReadString();
              lock (myLock)
                myProxies.Where(proxy => proxy.ExtName == name).ToList().ForEach(proxy => proxy.Connected.Value = true);
              break;
            case MessageKind.Call:
              OnCall(connection, reader);
              break;
            case MessageKind.Reply:
              OnReply(reader);
              break;
          }
        }
      }
      catch (Exception e)
      {
        Trace.WriteLine($"Protocol '{myName}': bad message: {e}");
      }
    }

    private void SendHello(SocketWire.Connection connection, RdProxyBase proxy)
    {
      TrySend(connection, Frame(MessageKind.Hello, writer =>
      {
        writer.Write(myName);
        writer.Write(proxy.ExtName);
      }));
    }

    private void OnHello(SocketWire.Connection connection, string extName)
    {
      lock (myLock)
      {
        if (!myBound.ContainsKey(extName))
        {
          // Answered when the ext gets bound.
          myWaitingHellos.Add(new KeyValuePair<SocketWire.Connection, string>(connection, extName));
          return;
        }
      }
      AnswerHello(connection, extName);
    }

    private void AnswerHello(SocketWire.Connection connection, string extName)
    {
      BoundExt ext;
      lock (myLock)
        myBound.TryGetValue(extName, out ext);
      if (ext?.Instance is RdExtBase rdExt)
        rdExt.Connected.Value = true;
      TrySend(connection, Frame(MessageKind.Ready, writer => writer.Write(extName)));
    }

    private void OnCall(SocketWire.Connection connection, BinaryReader reader)
    {
      var id = reader.ReadInt32();
      var extName = reader.ReadString();
      var key = reader.ReadString();
      BoundExt ext;
      MethodInfo method = null;
      lock (myLock)
      {
        if (myBound.TryGetValue(extName, out ext))
          ext.Methods.TryGetValue(key, out method);
      }
      if (method == null)
      {
        SendError(connection, id, new MissingMethodException(extName, key));
        return;
      }

      Task task;
      try
      {
        var args = method.GetParameters().Select(p => mySerializers.Read(reader, p.ParameterType)).ToArray();
        task = (Task) method.Invoke(ext.Instance, args) ?? throw new InvalidOperationException(key + " returned no task");
      }
      catch (Exception e)
      {
        SendError(connection, id, e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
        return;
      }
      // A finished task is answered at once, so the reply leaves before the scheduler turns idle.
      if (task.IsCompleted)
        SendReply(connection, id, method, task);
      else
        task.ContinueWith(t => SendReply(connection, id, method, t), TaskContinuationOptions.ExecuteSynchronously);
    }

    private void SendReply(SocketWire.Connection connection, int id, MethodInfo method, Task task)
    {
      if (task.IsFaulted || task.IsCanceled)
      {
        // The caller gets an InvalidOperationException even when the server's task was cancelled,
        // because OnReply fails every error reply alike. In rd-net, a cancelled call reaches the
        // caller as a cancelled task.
        SendError(connection, id, task.IsFaulted ? task.Exception.GetBaseException() : new TaskCanceledException());
        return;
      }
      byte[] frame;
      try
      {
        var resultType = GetResultType(method.ReturnType);
        frame = Frame(MessageKind.Reply, writer =>
        {
          writer.Write(id);
          writer.Write(true);
          if (resultType != null)
            mySerializers.Write(writer, resultType, method.ReturnType.GetProperty("Result").GetValue(task));
        });
      }
      catch (Exception e)
      {
        SendError(connection, id, e);
        return;
      }
      TrySend(connection, frame);
    }

    private static void SendError(SocketWire.Connection connection, int id, Exception error)
    {
      TrySend(connection, Frame(MessageKind.Reply, writer =>
      {
        writer.Write(id);
        writer.Write(false);
        writer.Write(error.GetType().FullName + ": " + error.Message);
      }));
    }

    private void OnReply(BinaryReader reader)
    {
      var id = reader.ReadInt32();
      PendingCall pending;
      lock (myLock)
      {
        if (!myPending.TryGetValue(id, out pending))
          return;
        myPending.Remove(id);
      }
      if (!reader.ReadBoolean())
      {
        // The error comes only as the remote exception's type name and message, wrapped in
        // InvalidOperationException. rd-net reports remote failures as RdFault.
        pending.Fail(new InvalidOperationException("Remote call failed: " + reader.ReadString()));
        return;
      }
      try
      {
        pending.Complete(mySerializers, reader);
      }
      catch (Exception e)
      {
        pending.Fail(e);
      }
    }

    private static byte[] Frame(MessageKind kind, Action<BinaryWriter> write)
    {
      using (var stream = new MemoryStream())
      using (var writer = new BinaryWriter(stream, Encoding.UTF8))
      {
        writer.Write((byte) kind);
        write(writer);
        writer.Flush();
        return stream.ToArray();
      }
    }

    private static bool TrySend(SocketWire.Connection connection, byte[] frame)
    {
      try
      {
        connection.Send(frame);
        return true;
      }
      catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
      {
        Trace.WriteLine("Protocol: send failed: " + e.Message);
        return false;
      }
    }

    private sealed class BoundExt
    {
      public BoundExt(object instance, Type rpcInterface)
      {
        Instance = instance;
        Name = rpcInterface.FullName;
        Methods = RdProxyBase.GetRpcMethods(rpcInterface).ToDictionary(MethodKey);
      }

      public object Instance { get; }
      public string Name { get; }
      public Dictionary<string, MethodInfo> Methods { get; }
    }
  }

  internal abstract class PendingCall
  {
    /// <summary>A null result type stands for a plain Task.</summary>
    internal static PendingCall Create(Type resultType)
      => (PendingCall) Activator.CreateInstance(
        typeof(PendingCall<>).MakeGenericType(resultType ?? typeof(object)), new object[] { resultType != null });

    internal abstract Task Task { get; }

    internal abstract void Complete(Serializers serializers, BinaryReader reader);

    internal abstract void Fail(Exception error);
  }

  internal sealed class PendingCall<T> : PendingCall
  {
    private readonly TaskCompletionSource<T> mySource =
      new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly bool myHasResult;

    public PendingCall(bool hasResult) { myHasResult = hasResult; }

    internal override Task Task => mySource.Task;

    internal override void Complete(Serializers serializers, BinaryReader reader)
      => mySource.TrySetResult(myHasResult ? (T) serializers.Read(reader, typeof(T)) : default(T));

    internal override void Fail(Exception error) => mySource.TrySetException(error);
  }
}
