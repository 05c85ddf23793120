// Part of the stand-in for the vendor's JetBrains.Common.WCF: what Mono's System.ServiceModel lacks
// and the services need: Task-returning operations, known types, clients and callbacks of a class,
// named pipes with duplex sessions, and pool threads for the hosts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Threading.Tasks;
using Castle.DynamicProxy;
using JetBrains.Lifetimes;

namespace JetBrains.Common.WCF
{
  internal static class MonoOperations
  {
    /// <summary>Mends the operations of a host's or a client's endpoint where Mono falls short.</summary>
    public static void Apply(ServiceEndpoint endpoint)
    {
      foreach (var operation in endpoint.Contract.Operations)
      {
        TaskOperations.Apply(operation);
        KnownTypesSerializer.Apply(operation);
        CallbackChannels.Apply(operation);
      }
    }
  }

  /// <summary>
  /// Mono's hosts send the Task of a Task-returning operation as its result, and its clients wait on
  /// a Task that never ends. Here such an operation takes its synchronous form on the wire: a host
  /// replies once the task has ended, with its result; a client's call returns an ended task (of a
  /// plain Task operation, through <see cref="ChannelForwarder"/>).
  /// </summary>
  internal sealed class TaskOperations : IOperationBehavior
  {
    private static readonly MethodInfo ourFromResult = typeof(Task).GetMethod(nameof(Task.FromResult));
    private readonly Type myResultType; // null for a plain Task

    private TaskOperations(Type resultType) => myResultType = resultType;

    public static void Apply(OperationDescription operation)
    {
      var result = operation.Messages.Count > 1 ? operation.Messages[1].Body.ReturnValue : null;
      if (result == null || !typeof(Task).IsAssignableFrom(result.Type))
        return;
      var resultType = result.Type.IsGenericType ? result.Type.GetGenericArguments()[0] : null;
      if (resultType == null)
        operation.Messages[1].Body.ReturnValue = null;
      else
        result.Type = resultType;
      operation.Behaviors.Add(new TaskOperations(resultType));
    }

    public void ApplyDispatchBehavior(OperationDescription operation, DispatchOperation dispatch) =>
      dispatch.Invoker = new Invoker(dispatch.Invoker, myResultType != null);

    public void ApplyClientBehavior(OperationDescription operation, ClientOperation client)
    {
      if (myResultType != null)
        client.Formatter = new Formatter(client.Formatter, myResultType);
    }

    public void AddBindingParameters(OperationDescription operation, BindingParameterCollection parameters) { }

    public void Validate(OperationDescription operation) { }

    private sealed class Invoker : IOperationInvoker
    {
      private readonly IOperationInvoker myInvoker;
      private readonly bool myHasResult;

      public Invoker(IOperationInvoker invoker, bool hasResult)
      {
        myInvoker = invoker;
        myHasResult = hasResult;
      }

      public bool IsSynchronous => true;

      public object[] AllocateInputs() => myInvoker.AllocateInputs();

      public object Invoke(object instance, object[] inputs, out object[] outputs)
      {
        var task = (Task) myInvoker.Invoke(instance, inputs, out outputs);
        // Mono's dispatcher makes faults of invocation exceptions only; it answers no other.
        try { task.GetAwaiter().GetResult(); }
        catch (Exception e) { throw new TargetInvocationException(e); }
        return myHasResult ? task.GetType().GetProperty("Result").GetValue(task) : null;
      }

      public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state) =>
        throw new NotSupportedException();

      public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result) =>
        throw new NotSupportedException();
    }

    private sealed class Formatter : IClientMessageFormatter
    {
      private readonly IClientMessageFormatter myFormatter;
      private readonly Type myResultType;

      public Formatter(IClientMessageFormatter formatter, Type resultType)
      {
        myFormatter = formatter;
        myResultType = resultType;
      }

      public Message SerializeRequest(MessageVersion version, object[] parameters) =>
        myFormatter.SerializeRequest(version, parameters);

      public object DeserializeReply(Message message, object[] parameters) =>
        ourFromResult.MakeGenericMethod(myResultType).Invoke(null, new[] { myFormatter.DeserializeReply(message, parameters) });
    }
  }

  /// <summary>Mono's serializers of a synchronous operation do without the operation's known types.</summary>
  internal sealed class KnownTypesSerializer : DataContractSerializerOperationBehavior
  {
    private readonly OperationDescription myOperation;

    private KnownTypesSerializer(OperationDescription operation, DataContractFormatAttribute format)
      : base(operation, format) => myOperation = operation;

    public static void Apply(OperationDescription operation)
    {
      if (operation.KnownTypes.Count == 0)
        return;
      var serializer = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
      if (serializer != null)
        operation.Behaviors.Remove(serializer);
      operation.Behaviors.Add(new KnownTypesSerializer(operation,
        serializer?.DataContractFormatAttribute ?? new DataContractFormatAttribute()));
    }

    public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes) =>
      base.CreateSerializer(type, name, ns, (knownTypes ?? new Type[0]).Union(myOperation.KnownTypes).ToList());
  }

  /// <summary>
  /// Mono's callback channels are transparent proxies typed IClientChannel, which Castle cannot proxy.
  /// During a duplex contract's operations the operation context hands out a callback channel of a
  /// class instead (see <see cref="ChannelForwarder"/>).
  /// </summary>
  internal sealed class CallbackChannels : IOperationBehavior
  {
    private readonly Type myCallbackType;

    private CallbackChannels(Type callbackType) => myCallbackType = callbackType;

    public static void Apply(OperationDescription operation)
    {
      var callbackType = operation.DeclaringContract.CallbackContractType;
      if (callbackType != null)
        operation.Behaviors.Add(new CallbackChannels(callbackType));
    }

    public void ApplyDispatchBehavior(OperationDescription operation, DispatchOperation dispatch) =>
      dispatch.Invoker = new Invoker(dispatch.Invoker, myCallbackType);

    public void ApplyClientBehavior(OperationDescription operation, ClientOperation client) { }

    public void AddBindingParameters(OperationDescription operation, BindingParameterCollection parameters) { }

    public void Validate(OperationDescription operation) { }

    private sealed class Invoker : IOperationInvoker
    {
      private readonly IOperationInvoker myInvoker;
      private readonly Type myCallbackType;

      public Invoker(IOperationInvoker invoker, Type callbackType)
      {
        myInvoker = invoker;
        myCallbackType = callbackType;
      }

      public bool IsSynchronous => myInvoker.IsSynchronous;

      public object[] AllocateInputs() => myInvoker.AllocateInputs();

      public object Invoke(object instance, object[] inputs, out object[] outputs)
      {
        var context = OperationContext.Current;
        OperationContext.Current = new OperationContext(
          (IContextChannel) ChannelForwarder.Wrap(typeof(IContextChannel), context.Channel, myCallbackType));
        try { return myInvoker.Invoke(instance, inputs, out outputs); }
        finally { OperationContext.Current = context; }
      }

      public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state) =>
        myInvoker.InvokeBegin(instance, inputs, callback, state);

      public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result) =>
        myInvoker.InvokeEnd(instance, out outputs, result);
    }
  }

  /// <summary>
  /// A Mono client channel is a transparent proxy whose type is its contract interface, which code
  /// that looks into a service's class (Castle's proxies of it) cannot take. Clients are handed out as
  /// objects of a class that passes each call to the channel.
  /// </summary>
  internal sealed class ChannelForwarder : IInterceptor
  {
    /// <summary>
    /// A Mono duplex client does not notice that its connection is gone and waits out the timeout of
    /// each call; the duplex clients of workspace hosts (over pipes) make quick registrations.
    /// </summary>
    private static readonly TimeSpan ourDuplexCallTimeout = TimeSpan.FromSeconds(10);

    private static readonly ProxyGenerator ourGenerator = new ProxyGenerator();
    private readonly object myChannel;

    private ChannelForwarder(object channel) => myChannel = channel;

    public static object WrapClient(Type contractType, object channel, bool duplexOverPipe)
    {
      if (duplexOverPipe)
        ((IContextChannel) channel).OperationTimeout = ourDuplexCallTimeout;
      return Wrap(contractType, channel);
    }

    public static object Wrap(Type contractType, object channel, params Type[] moreContractTypes) =>
      ourGenerator.CreateInterfaceProxyWithoutTarget(contractType, moreContractTypes, new ChannelForwarder(channel));

    public void Intercept(IInvocation invocation)
    {
      try { invocation.ReturnValue = invocation.Method.Invoke(myChannel, invocation.Arguments); }
      catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
      // A plain Task operation has no result on the wire, and Mono's channel answers it with null.
      if (invocation.ReturnValue == null && invocation.Method.ReturnType == typeof(Task))
        invocation.ReturnValue = Task.CompletedTask;
    }
  }

  /// <summary>
  /// Mono's WCF keeps a pool thread waiting for each listener, for each session's messages and for
  /// each connection the port router passes on. Mono's pool raises its limit of working threads
  /// slowly (about two a second) unless its minimum is high, and replies then wait for seconds. A
  /// process that hosts services gets a high minimum.
  /// </summary>
  internal static class ListenerThreads
  {
    private const int Minimum = 200; // Mono's default maximum

    public static void Reserve()
    {
      ThreadPool.GetMinThreads(out var workers, out var ports);
      ThreadPool.GetMaxThreads(out var maxWorkers, out var maxPorts);
      if (workers < Minimum || ports < Minimum)
        ThreadPool.SetMinThreads(Math.Min(maxWorkers, Math.Max(workers, Minimum)), Math.Min(maxPorts, Math.Max(ports, Minimum)));
    }
  }

  /// <summary>
  /// Mono's named pipes have no duplex sessions. A process serves a pipe's paths below a loopback
  /// net.tcp address and publishes that address in a file of the pipe's name; clients' net.pipe
  /// addresses lead there. The first segment of a net.pipe path names its pipe.
  /// </summary>
  public static class NamedPipes
  {
    private static readonly string ourFolder = Path.Combine(Path.GetTempPath(), "JetBrains.Common.WCF.pipes");

    /// <summary>
    /// Serves the pipe of the name at the address until the lifetime ends. The file names the serving
    /// process too, and the pipes of processes that are gone are dropped here.
    /// </summary>
    public static void Publish(Lifetime lifetime, string name, Uri address)
    {
      Directory.CreateDirectory(ourFolder);
      foreach (var published in Directory.GetFiles(ourFolder))
        DropIfStale(published);
      // Written aside and moved in, so that no one reads it half written.
      var written = Path.GetTempFileName();
      File.WriteAllLines(written, new[] { address.ToString(), System.Diagnostics.Process.GetCurrentProcess().Id.ToString() });
      var file = Path.Combine(ourFolder, Uri.EscapeDataString(name));
      File.Move(written, file);
      lifetime.OnTermination(() => File.Delete(file));
    }

    private static void DropIfStale(string file)
    {
      try
      {
        var lines = File.ReadAllLines(file);
        if (lines.Length > 1 && int.TryParse(lines[1], out var processId))
          System.Diagnostics.Process.GetProcessById(processId);
      }
      catch (ArgumentException) { File.Delete(file); } // no such process
      catch (IOException) { } // gone meanwhile
    }

    /// <summary>The address that serves a net.pipe address; other addresses stay as they are.</summary>
    internal static Uri Resolve(Uri address)
    {
      if (address.Scheme != "net.pipe")
        return address;
      var path = Uri.UnescapeDataString(address.AbsolutePath).Trim('/');
      var name = path.Split('/')[0];
      var file = Path.Combine(ourFolder, Uri.EscapeDataString(name));
      if (!File.Exists(file))
        throw new EndpointNotFoundException($"No pipe '{name}' is served for '{address}'");
      return WcfBindings.Combine(File.ReadAllLines(file)[0], path);
    }
  }
}
