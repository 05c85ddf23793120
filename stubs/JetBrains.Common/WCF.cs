// Stand-in for the vendor's JetBrains.Common.WCF: a pool of WCF service hosts under one base
// address, and a pool of clients of such services. Hosting and connecting are not written yet.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using JetBrains.Lifetimes;
using JetBrains.Util;

namespace JetBrains.Common.WCF.Host
{
  /// <summary>One service to host: the instance, the contract it serves and its address below the base one.</summary>
  public class ServiceEntry
  {
    public object Service { get; set; }
    public Type ContractType { get; set; }
    public string RelativeServiceAddress { get; set; }
    public ConcurrencyMode ConcurrencyMode { get; set; } = ConcurrencyMode.Single;
    public TransferMode TransferMode { get; set; } = TransferMode.Buffered;
    public bool UseReliableSession { get; set; }
  }

  /// <summary>Hosts the services added to it from Open until the lifetime ends.</summary>
  public class HostsPool
  {
    private readonly List<KeyValuePair<ServiceEntry, bool>> myEntries = new List<KeyValuePair<ServiceEntry, bool>>();

    public HostsPool(Lifetime lifetime, string baseAddress)
      : this(null, lifetime, baseAddress)
    {
    }

    public HostsPool(ILogger logger, Lifetime lifetime, string baseAddress)
    {
      Lifetime = lifetime;
      BaseAddress = baseAddress;
    }

    public Lifetime Lifetime { get; }

    public string BaseAddress { get; }

    public void AddService(ServiceEntry entry, bool addMetadataExchangeEndpoint) =>
      myEntries.Add(new KeyValuePair<ServiceEntry, bool>(entry, addMetadataExchangeEndpoint));

    public void Open(bool waitUntilOpened = true) =>
      throw new NotImplementedException("Hosting WCF services is not written yet.");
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
    public ClientsPool(ILogger logger, string baseAddress, System.ServiceModel.Channels.Binding binding,
      ICommunicationExceptionsHandler exceptionsHandler)
    {
      BaseAddress = baseAddress;
    }

    public string BaseAddress { get; }

    public bool TryGetService(Type contractType, out object service)
    {
      service = null;
      return false;
    }

    /// <summary>Makes a client of the contract at the address below the base one; a callback makes it a duplex one.</summary>
    public object RegisterAndGetService(Lifetime lifetime, Type contractType, string relativeAddress, object callbackService) =>
      throw new NotImplementedException("WCF clients are not written yet.");
  }
}
