// Part of the stand-in for the vendor's JetBrains.Common.WCF: what Mono's System.ServiceModel lacks
// and the services need: Task-returning operations, clients of a class, and named pipes with duplex
// sessions.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading.Tasks;
using Castle.DynamicProxy;
using JetBrains.Lifetimes;

namespace JetBrains.Common.WCF
{
  /// <summary>
  /// Mono's hosts send the Task of a Task-returning operation as its result, and its clients wait on
  /// a Task that never ends. Here such an operation takes its synchronous form on the wire: a host
  /// replies once the task has ended, with its result; a client's call returns an ended task.
  /// </summary>
  internal sealed class TaskOperations : IOperationBehavior
  {
    private static readonly MethodInfo ourFromResult = typeof(Task).GetMethod(nameof(Task.FromResult));
    private readonly Type myResultType; // null for a plain Task

    private TaskOperations(Type resultType) => myResultType = resultType;

    public static void Apply(ServiceEndpoint endpoint)
    {
      foreach (var operation in endpoint.Contract.Operations)
      {
        var result = operation.Messages.Count > 1 ? operation.Messages[1].Body.ReturnValue : null;
        if (result == null || !typeof(Task).IsAssignableFrom(result.Type))
          continue;
        var resultType = result.Type.IsGenericType ? result.Type.GetGenericArguments()[0] : null;
        if (resultType == null)
          operation.Messages[1].Body.ReturnValue = null;
        else
          result.Type = resultType;
        operation.Behaviors.Add(new TaskOperations(resultType));
      }
    }

    public void ApplyDispatchBehavior(OperationDescription operation, DispatchOperation dispatch) =>
      dispatch.Invoker = new Invoker(dispatch.Invoker, myResultType != null);

    public void ApplyClientBehavior(OperationDescription operation, ClientOperation client) =>
      client.Formatter = new Formatter(client.Formatter, myResultType);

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

      public object DeserializeReply(Message message, object[] parameters)
      {
        var result = myFormatter.DeserializeReply(message, parameters);
        return myResultType == null ? Task.CompletedTask : ourFromResult.MakeGenericMethod(myResultType).Invoke(null, new[] { result });
      }
    }
  }

  /// <summary>
  /// A Mono client channel is a transparent proxy whose type is its contract interface, which code
  /// that looks into a service's class (Castle's proxies of it) cannot take. Clients are handed out as
  /// objects of a class that passes each call to the channel.
  /// </summary>
  internal sealed class ChannelForwarder : IInterceptor
  {
    private static readonly ProxyGenerator ourGenerator = new ProxyGenerator();
    private readonly object myChannel;

    private ChannelForwarder(object channel) => myChannel = channel;

    public static object Wrap(Type contractType, object channel) =>
      ourGenerator.CreateInterfaceProxyWithoutTarget(contractType, new ChannelForwarder(channel));

    public void Intercept(IInvocation invocation)
    {
      try { invocation.ReturnValue = invocation.Method.Invoke(myChannel, invocation.Arguments); }
      catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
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

    /// <summary>Serves the pipe of the name at the address until the lifetime ends.</summary>
    public static void Publish(Lifetime lifetime, string name, Uri address)
    {
      Directory.CreateDirectory(ourFolder);
      var file = Path.Combine(ourFolder, Uri.EscapeDataString(name));
      File.WriteAllText(file, address.ToString());
      lifetime.OnTermination(() => File.Delete(file));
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
      return WcfBindings.Combine(File.ReadAllText(file), path);
    }
  }
}
