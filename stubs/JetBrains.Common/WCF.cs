// Stand-in for the vendor's JetBrains.Common.WCF: a pool of WCF service hosts under one base
// address, and a pool of clients of such services, on Mono's System.ServiceModel.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;
using System.Threading;
using System.Xml;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Common.WCF
{
  /// <summary>
  /// The binding that works on Mono (pipe addresses are served over it too, see NamedPipes): net.tcp
  /// with no security, no reliable sessions (Mono has none), buffered messages of any size (Mono's
  /// streamed net.tcp hangs), idle sessions kept a day.
  /// </summary>
  internal static class WcfBindings
  {
    public static Binding Create() => new NetTcpBinding(SecurityMode.None)
    {
      MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue,
      ReaderQuotas = XmlDictionaryReaderQuotas.Max,
      ReceiveTimeout = TimeSpan.FromDays(1), SendTimeout = TimeSpan.FromMinutes(10)
    };

    /// <summary>The address below the base one; the base is taken as a folder.</summary>
    public static Uri Combine(string baseAddress, string relativeAddress) =>
      new Uri(new Uri(baseAddress.TrimEnd('/') + "/"), relativeAddress.Trim('/'));
  }
}

namespace JetBrains.Common.WCF.Host
{
  /// <summary>One service to host: the instance, the contract it serves and its address below the base one.</summary>
  public class ServiceEntry
  {
    public object Service { get; set; }
    public Type ContractType { get; set; }
    public string RelativeServiceAddress { get; set; }
    public ConcurrencyMode ConcurrencyMode { get; set; } = ConcurrencyMode.Single;

    /// <summary>Not followed on Mono: messages are buffered whole (see WcfBindings).</summary>
    public TransferMode TransferMode { get; set; } = TransferMode.Buffered;

    /// <summary>Not followed: Mono has no reliable sessions.</summary>
    public bool UseReliableSession { get; set; }
  }

  /// <summary>
  /// Hosts the services added to it, each at its address below the net.tcp base address, from Open
  /// until the lifetime ends. All pools of one port share it through a <see cref="PortRouter"/>; a
  /// service added with a metadata endpoint serves its WSDL at http://host:port/address?wsdl.
  /// </summary>
  public class HostsPool
  {
    private readonly ILogger myLogger;
    private readonly List<KeyValuePair<ServiceEntry, bool>> myEntries = new List<KeyValuePair<ServiceEntry, bool>>();
    private readonly List<ServiceHost> myHosts = new List<ServiceHost>();
    private readonly List<KeyValuePair<string, string>> myRoutes = new List<KeyValuePair<string, string>>();
    private PortRouter myRouter;

    public HostsPool(Lifetime lifetime, string baseAddress)
      : this(null, lifetime, baseAddress)
    {
    }

    public HostsPool(ILogger logger, Lifetime lifetime, string baseAddress)
    {
      myLogger = logger ?? Logger.GetLogger(typeof(HostsPool));
      Lifetime = lifetime;
      BaseAddress = baseAddress;
      lifetime.OnTermination(Close);
    }

    public Lifetime Lifetime { get; }

    public string BaseAddress { get; }

    public void AddService(ServiceEntry entry, bool addMetadataExchangeEndpoint)
    {
      lock (myEntries)
        myEntries.Add(new KeyValuePair<ServiceEntry, bool>(entry, addMetadataExchangeEndpoint));
    }

    /// <summary>Opens the services added so far; without waiting, failures are only logged.</summary>
    public void Open(bool waitUntilOpened = true)
    {
      if (waitUntilOpened)
        DoOpen();
      else
        ThreadPool.QueueUserWorkItem(_ => myLogger.CatchSilent(DoOpen));
    }

    private void DoOpen()
    {
      lock (myHosts)
      {
        if (Lifetime.IsTerminated)
          return;
        var baseUri = WcfBindings.Combine(BaseAddress, "");
        if (baseUri.Scheme != "net.tcp")
          throw new NotSupportedException($"Only net.tcp base addresses are hosted, not '{BaseAddress}'");
        myRouter = myRouter ?? PortRouter.Acquire(baseUri);
        KeyValuePair<ServiceEntry, bool>[] entries;
        lock (myEntries)
        {
          entries = myEntries.ToArray();
          myEntries.Clear();
        }
        foreach (var pair in entries)
        {
          var host = CreateHost(baseUri, pair.Key, pair.Value);
          myHosts.Add(host);
          host.Open();
        }
        myLogger.Info("Services opened at {0}", BaseAddress);
      }
    }

    private ServiceHost CreateHost(Uri baseUri, ServiceEntry entry, bool addMetadataEndpoint)
    {
      var host = new ServiceHost(entry.Service);
      ListenerThreads.Reserve();
      var behavior = host.Description.Behaviors.Find<ServiceBehaviorAttribute>();
      behavior.InstanceContextMode = InstanceContextMode.Single;
      behavior.ConcurrencyMode = entry.ConcurrencyMode;
      behavior.IncludeExceptionDetailInFaults = true;
      var path = entry.RelativeServiceAddress.Trim('/');
      // Clients call the public address; the host listens on the loopback port the router forwards to.
      MonoOperations.Apply(host.AddServiceEndpoint(entry.ContractType, WcfBindings.Create(), new Uri(baseUri, path),
        AddRoute(baseUri.Scheme, path)));
      // Mono's mex endpoints answer with empty metadata; its WSDL pages work. An exact host name keeps
      // the page's listener on loopback.
      if (addMetadataEndpoint)
        host.Description.Behaviors.Add(new ServiceMetadataBehavior
        {
          HttpGetEnabled = true, HttpGetUrl = AddRoute("http", path),
          HttpGetBinding = new CustomBinding(new TextMessageEncodingBindingElement(MessageVersion.None, Encoding.UTF8),
            new HttpTransportBindingElement { HostNameComparisonMode = HostNameComparisonMode.Exact })
        });
      return host;
    }

    private Uri AddRoute(string scheme, string path)
    {
      myRoutes.Add(new KeyValuePair<string, string>(scheme, path));
      return myRouter.AddRoute(scheme, path);
    }

    private void Close()
    {
      lock (myHosts)
      {
        foreach (var host in myHosts)
        {
          try { host.Close(TimeSpan.FromSeconds(5)); }
          catch (Exception) { host.Abort(); }
        }
        myHosts.Clear();
        foreach (var route in myRoutes)
          myRouter.RemoveRoute(route.Key, route.Value);
        myRoutes.Clear();
        myRouter?.Release();
        myRouter = null;
      }
    }
  }
}

namespace JetBrains.Common.WCF.Client
{
  /// <summary>Decides what a communication failure of a client means.</summary>
  public interface ICommunicationExceptionsHandler { }

  /// <summary>Lets communication failures reach the caller.</summary>
  public class ThroughCommunicationExceptionsHandler : ICommunicationExceptionsHandler { }

  /// <summary>Clients of the services under one base address, each made once and kept while its lifetime lives.</summary>
  public class ClientsPool
  {
    private readonly Dictionary<Type, object> myServices = new Dictionary<Type, object>();

    /// <summary>The clients take the one binding that works on Mono (see WcfBindings).</summary>
    public ClientsPool(ILogger logger, string baseAddress, Binding binding,
      ICommunicationExceptionsHandler exceptionsHandler)
    {
      BaseAddress = baseAddress;
    }

    public string BaseAddress { get; }

    public bool TryGetService(Type contractType, out object service)
    {
      lock (myServices)
        return myServices.TryGetValue(contractType, out service);
    }

    /// <summary>Makes a client of the contract at the address below the base one; a callback makes it a duplex one.</summary>
    public object RegisterAndGetService(Lifetime lifetime, Type contractType, string relativeAddress, object callbackService)
    {
      var address = NamedPipes.Resolve(WcfBindings.Combine(BaseAddress, relativeAddress));
      var binding = WcfBindings.Create();
      var endpoint = new EndpointAddress(address);
      var factory = callbackService == null
        ? (ChannelFactory) Activator.CreateInstance(typeof(ChannelFactory<>).MakeGenericType(contractType), binding, endpoint)
        : (ChannelFactory) Activator.CreateInstance(typeof(DuplexChannelFactory<>).MakeGenericType(contractType),
          new InstanceContext(callbackService), binding, endpoint);
      MonoOperations.Apply(factory.Endpoint);
      var service = ChannelForwarder.WrapClient(contractType,
        factory.GetType().GetMethod("CreateChannel", Type.EmptyTypes).Invoke(factory, null),
        callbackService != null && BaseAddress.StartsWith("net.pipe:"));
      lock (myServices)
        myServices[contractType] = service;
      lifetime.OnTermination(() =>
      {
        lock (myServices)
          myServices.Remove(contractType);
        try { factory.Close(); }
        catch (Exception) { factory.Abort(); }
      });
      return service;
    }
  }
}
