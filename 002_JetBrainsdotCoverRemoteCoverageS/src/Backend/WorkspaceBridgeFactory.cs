/*
 * Publishes each workspace's services as WCF endpoints on this server's port, forwarding calls to
 * services obtained from an IWorkspaceHost. At construction it emits, for each descriptor not
 * marked TimeCritical, a dynamic interface in which synchronous operations are replaced by
 * Begin/End asynchronous-pattern pairs, and records which original contract each emitted type
 * belongs to. CreateWorkspaceBridge then takes each contract (the descriptors plus the progress
 * and availability-check services) and picks the emitted type if there is one, otherwise the
 * original. It gets the host's service for that type, wraps it in a Castle interface proxy and
 * adds it to a per-workspace hosts pool. A SignalServiceBridge is added for signal registration,
 * and the pool is opened last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.ServiceModel;
using System.Threading.Tasks;
using Castle.DynamicProxy;
using Castle.DynamicProxy.Generators;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Common.WCF;
using JetBrains.Common.WCF.Host;
using JetBrains.Util;
using JetBrains.Util.Logging;
using JetBrains.dotCover.RemoteCoverageServer.Config;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.dotCover.Workspace.Contract;
using JetBrains.dotCover.Workspace.Contract.ExternalWorkspace;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using ServiceEntry = JetBrains.Common.WCF.Host.ServiceEntry;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend
{
  [ShellComponent]
  internal class WorkspaceBridgeFactory : IWorkspaceBridgeFactory
  {
    private readonly IServerConfigurationProvider myServerConfigurationProvider;
    private readonly IEnumerable<IServiceDescriptor> myServiceDescriptors;
    private readonly ILoggerProvider myLoggerProvider;

    /// <summary>
    /// One proxy generator and one options object, shared by every factory instance and by
    /// SignalServiceBridge.
    /// </summary>
    private static readonly ProxyGenerator ourGenerator = new ProxyGenerator();
    private static readonly ProxyGenerationOptions ourGenerationOptions = new ProxyGenerationOptions();

    static WorkspaceBridgeFactory()
    {
      // Keeps Castle from replicating ServiceContractAttribute onto generated proxy classes; the
      // static constructor runs before any proxy is built with ourGenerator.
      AttributesToAvoidReplicating.Add<ServiceContractAttribute>();
    }

    public WorkspaceBridgeFactory([NotNull] IServerConfigurationProvider serverConfigurationProvider,
                                  [NotNull] IEnumerable<IServiceDescriptor> serviceDescriptors,
                                  [NotNull] ILoggerProvider loggerProvider)
    {
      if (serverConfigurationProvider == null)
        throw new ArgumentNullException("serverConfigurationProvider");
      if (serviceDescriptors == null)
        throw new ArgumentNullException("serviceDescriptors");
      if (loggerProvider == null)
        throw new ArgumentNullException("loggerProvider");

      myServerConfigurationProvider = serverConfigurationProvider;
      myServiceDescriptors = serviceDescriptors;
      myLoggerProvider = loggerProvider;

      // Runs after field initializers, so myAsyncContractsMap, declared below, already exists; the
      // map is filled once here and only read afterwards.
      CreateAsyncContractTypes();
    }

    /// <summary>
    /// Original contract type to emitted async interface; only non-time-critical descriptor
    /// contracts have entries.
    /// </summary>
    private readonly IDictionary<Type, Type> myAsyncContractsMap = new Dictionary<Type, Type>();

    public void CreateWorkspaceBridge(IWorkspaceHost workspaceHost)
    {
      var logger = Logger.GetLogger(string.Format("Workspace#{0}", workspaceHost.WorkspaceId));
      // A new pool per call, bound to the workspace's lifetime and rooted at the address for the
      // configured port.
      var hostsPool = new HostsPool(
        logger,
        workspaceHost.LifetimeDefinition.Lifetime,
        RemoteCoverageServerAddressBuilder.GetServerAddress(myServerConfigurationProvider.PortNumber)
        );

      var contractTypes = myServiceDescriptors.Select(d => d.ContractType).ToList();
      // Workspace services
      contractTypes.Add(typeof (IProgressService));
      contractTypes.Add(typeof (IAvailabilityCheckService));

      foreach (var contractType in contractTypes)
      {
        // The address is derived from the original contract type, so it does not depend on whether
        // the emitted or the original type ends up hosted.
        var serviceAddress = WorkspaceServiceAddressHelper.GetRelativeServiceAddress(
          workspaceHost.WorkspaceId,
          contractType);

        Type asyncContractType;
        // Time-critical contracts, IProgressService and IAvailabilityCheckService have no entry
        // and are hosted with their own type.
        if (!myAsyncContractsMap.TryGetValue(contractType, out asyncContractType))
          asyncContractType = contractType;

        // The host is asked for the emitted type as well, so the workspace-side client uses the
        // same Begin/End shape as the hosted endpoint.
        var service = workspaceHost.GetService(asyncContractType);
        // With Type.EmptyTypes the proxy implements only asyncContractType, forwarding every call
        // to the workspace client.
        var serviceProxy = ourGenerator.CreateInterfaceProxyWithTarget(
          asyncContractType,
          Type.EmptyTypes,
          service,
          ourGenerationOptions);

        hostsPool.AddService(CreateServiceEntry(serviceProxy, asyncContractType, serviceAddress), true);
      }

      // The signal contract is hosted through a hand-written bridge rather than a proxy, because
      // it needs the caller's duplex callback channel.
      var signalContractType = typeof (ISignalReceiverRegistrationService);
      var signalService = new SignalServiceBridge(workspaceHost, myLoggerProvider);
      var signalServiceAddress = WorkspaceServiceAddressHelper.GetRelativeServiceAddress(
        workspaceHost.WorkspaceId,
        signalContractType);
      hostsPool.AddService(CreateServiceEntry(signalService, signalContractType, signalServiceAddress), true);

      // Opened only after every service entry has been added.
      hostsPool.Open(false);
    }

    /// <summary>
    /// Every entry built here uses a reliable session.
    /// </summary>
    private static ServiceEntry CreateServiceEntry(object service, Type contractType, string relativeServiceAddress)
    {
      return new ServiceEntry
        {
          Service = service,
          ContractType = contractType,
          RelativeServiceAddress = relativeServiceAddress,
          UseReliableSession = true
        };
    }

    /// <summary>
    /// All emitted interfaces go into one dynamic module; each takes the contract's simple name,
    /// with no namespace.
    /// </summary>
    private void CreateAsyncContractTypes()
    {
      var contractsModuleBuilder = CreateAsyncContractsModuleBuilder();
      var operationContractAttributeBuilder = CreateOperationContractAttributeBuilder();

      foreach (var serviceDescriptor in myServiceDescriptors.Where(descriptor => !descriptor.TimeCritical))
      {
        var typeBuilder = contractsModuleBuilder.DefineType(
          serviceDescriptor.ContractType.Name,
          TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract);

        // Type-level attributes, ServiceContractAttribute included, are copied so the emitted
        // interface remains a WCF contract.
        foreach (var customAttributeData in CustomAttributeData.GetCustomAttributes(serviceDescriptor.ContractType))
          typeBuilder.SetCustomAttribute(CreateAttributeCopyBuilder(customAttributeData));

        // On an interface type, GetMethods returns only the methods declared on that interface
        // itself.
        var methods = serviceDescriptor.ContractType.GetMethods();
        foreach (var method in methods)
        {
          // Task-based should be handled on server and client side
          if (typeof (Task).IsAssignableFrom(method.ReturnType))
          {
            // Task-returning methods are copied unchanged.
            CloneMethod(typeBuilder, method);
            continue;
          }

          var operationContractAttribute =
            (OperationContractAttribute) method.GetCustomAttributes(typeof (OperationContractAttribute), false).FirstOrDefault();

          // Methods without OperationContract, and Begin halves already marked AsyncPattern, are
          // copied unchanged.
          if (operationContractAttribute == null || operationContractAttribute.AsyncPattern)
          {
            CloneMethod(typeBuilder, method);
            continue;
          }
          // if other Begin/End methods declared in original contract, do not need to build them again
          if (methods.Any(m => m.Name.Equals("Begin" + method.Name) || m.Name.Equals("End" + method.Name)))
            continue;

          // The synchronous method itself is not added. For example, string Foo(int x) becomes
          // IAsyncResult BeginFoo(int x, AsyncCallback callback, object state) plus string
          // EndFoo(IAsyncResult asyncResult).
          CreateAsyncPatternMethods(typeBuilder, method, operationContractAttributeBuilder);
        }

        // CreateType completes the interface; TypeBuilder members cannot be added after this.
        myAsyncContractsMap[serviceDescriptor.ContractType] = typeBuilder.CreateType();
      }
    }

    /// <summary>
    /// Run-only dynamic assembly in the current AppDomain; each factory instance defines its own.
    /// </summary>
    private static ModuleBuilder CreateAsyncContractsModuleBuilder()
    {
      var assemblyName = new AssemblyName("AsyncContractsAssembly");
      var assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(
        assemblyName, AssemblyBuilderAccess.Run);
      return assemblyBuilder.DefineDynamicModule("AsyncContractsModule");
    }

    /// <summary>
    /// Builds [OperationContract(AsyncPattern = true)], set through the AsyncPattern property; one
    /// builder is reused for every generated Begin method.
    /// </summary>
    private static CustomAttributeBuilder CreateOperationContractAttributeBuilder()
    {
      var attributeType = typeof (OperationContractAttribute);
      var operationContractAttributeConstructor = attributeType.GetConstructor(Type.EmptyTypes);
      if (operationContractAttributeConstructor == null)
        throw new ApplicationException("Can't create operation contract attribute instance");
      return new CustomAttributeBuilder(operationContractAttributeConstructor,
        EmptyArray<object>.Instance,
        new[] {attributeType.GetProperty("AsyncPattern")}, new object[] {true});
    }

    /// <summary>
    /// Recreates an attribute from its metadata: constructor arguments, then named arguments split
    /// into properties and fields. Names and values line up because each pair is filtered with the
    /// same test over the same sequence in the same order.
    /// </summary>
    private static CustomAttributeBuilder CreateAttributeCopyBuilder(CustomAttributeData attributeData)
    {
      var constructorArgs = attributeData.ConstructorArguments.Select(ca => ca.Value).ToArray();
      // Without named arguments only the constructor form is needed.
      if (attributeData.NamedArguments == null)
        return new CustomAttributeBuilder(attributeData.Constructor, constructorArgs);

      var namedProperties = attributeData.NamedArguments.SelectNotNull(na => na.MemberInfo as PropertyInfo).
        ToArray();
      var namedPropertyValues = attributeData.NamedArguments
        .Where(na => na.MemberInfo is PropertyInfo).
        Select(na => na.TypedValue.Value).
        ToArray();
      var namedFields =
        attributeData.NamedArguments.SelectNotNull(na => na.MemberInfo as FieldInfo).ToArray();
      var namedFieldValues =
        attributeData.NamedArguments.Where(na => na.MemberInfo is FieldInfo).
          Select(na => na.TypedValue.Value).
          ToArray();

      return new CustomAttributeBuilder(attributeData.Constructor, constructorArgs, namedProperties,
        namedPropertyValues, namedFields, namedFieldValues);
    }

    /// <summary>
    /// Copies name, method attributes (so the method stays abstract on the interface), calling
    /// convention and signature, along with parameter names and every method attribute,
    /// OperationContract included.
    /// </summary>
    private static void CloneMethod(TypeBuilder typeBuilder, MethodInfo method)
    {
      var parameters = method.GetParameters();
      var methodBuilder = typeBuilder.DefineMethod(
        method.Name, method.Attributes, method.CallingConvention, method.ReturnType,
        parameters.Select(pi => pi.ParameterType).ToArray());
      // DefineParameter positions start at 1 because position 0 denotes the return value;
      // reflection positions start at 0.
      foreach (var parameter in parameters)
        methodBuilder.DefineParameter(
          parameter.Position + 1, parameter.Attributes, parameter.Name);

      foreach (var customAttributeData in CustomAttributeData.GetCustomAttributes(method))
        methodBuilder.SetCustomAttribute(CreateAttributeCopyBuilder(customAttributeData));
    }

    /// <summary>
    /// Emits the asynchronous pair for one synchronous operation. The original method's other
    /// attributes are copied to neither of the two methods.
    /// </summary>
    private static void CreateAsyncPatternMethods(TypeBuilder typeBuilder, MethodInfo method, CustomAttributeBuilder operationContractAttributeBuilder)
    {
      var parameters = method.GetParameters();
      var beginMethodName = string.Format("Begin{0}", method.Name);
      var endMethodName = string.Format("End{0}", method.Name);

      // Both Begin and End reuse the original method attributes, keeping them abstract and virtual
      // interface members.
      var beginAttributes = method.Attributes;
      var beginMethodParameterTypes = new List<Type>(parameters.Select(pi => pi.ParameterType));
      beginMethodParameterTypes.Add(typeof (AsyncCallback));
      beginMethodParameterTypes.Add(typeof (object));

      var beginMethodBuilder = typeBuilder.DefineMethod(beginMethodName, beginAttributes, CallingConventions.Standard,
        typeof (IAsyncResult), beginMethodParameterTypes.ToArray());

      foreach (var parameterInfo in parameters)
        beginMethodBuilder.DefineParameter(
          parameterInfo.Position + 1, parameterInfo.Attributes, parameterInfo.Name);

      // The extra parameters follow the originals: with two original parameters, callback is
      // position 3 and state is position 4.
      beginMethodBuilder.DefineParameter(parameters.Length + 1, ParameterAttributes.In, "callback");
      beginMethodBuilder.DefineParameter(parameters.Length + 2, ParameterAttributes.In, "state");

      // Only the Begin method carries OperationContract; End has none.
      beginMethodBuilder.SetCustomAttribute(operationContractAttributeBuilder);

      var endMethodParameterTypes = new[] {typeof (IAsyncResult)};
      var endMethodAttributes = method.Attributes;

      var endMethodBuilder = typeBuilder.DefineMethod(endMethodName, endMethodAttributes, CallingConventions.Standard,
        method.ReturnType, endMethodParameterTypes);
      endMethodBuilder.DefineParameter(1, ParameterAttributes.None, "asyncResult");
    }

    #region signals
    /// <summary>
    /// Hosts the signal registration contract, relaying each call to the workspace's duplex
    /// registration service with the caller's callback channel as transmitter.
    /// </summary>
    private class SignalServiceBridge: ISignalReceiverRegistrationService
    {
      [NotNull] private readonly IWorkspaceHost myWorkspaceHost;
      [NotNull] private readonly ILogger myLogger;

      /// <summary>
      /// Null until the first Register or Deregister call; then reused for every later call on this
      /// instance.
      /// </summary>
      [CanBeNull] private ISignalReceiverRegistrationService myWorkspaceSignalService;

      public SignalServiceBridge([NotNull] IWorkspaceHost workspaceHost,
                                 [NotNull] ILoggerProvider loggerProvider)
      {
        myWorkspaceHost = workspaceHost;
        myLogger = loggerProvider.GetLogger(GetType());
      }

      public void RegisterSignalReceiver([NotNull] string receiverId)
      {
        myLogger.Verbose("Signals receiving requested. ReceiverId: {0}", receiverId);

        EnsureWorkspaceSignalServiceCreated();
        myWorkspaceSignalService.RegisterSignalReceiver(receiverId);
      }

      public void DeregisterSignalReceiver([NotNull] string receiverId)
      {
        myLogger.Verbose("Signals receiving stopped. ReceiverId: {0}", receiverId);

        EnsureWorkspaceSignalServiceCreated();
        myWorkspaceSignalService.DeregisterSignalReceiver(receiverId);
      }

      /// <summary>
      /// Must first run inside a WCF operation, since it reads OperationContext.Current; the
      /// callback channel of that first caller serves all later calls.
      /// </summary>
      private void EnsureWorkspaceSignalServiceCreated()
      {
        if (myWorkspaceSignalService != null)
          return;

        var callbackChannel = System.ServiceModel.OperationContext.Current.GetCallbackChannel<ISignalTransmitter>();
        if (callbackChannel == null)
          throw new ApplicationException("Signal transmitter not found in the current operation context");
        // The callback channel is wrapped in a Castle proxy that implements only
        // ISignalTransmitter before it is passed to the workspace.
        var transmitter = ourGenerator.CreateInterfaceProxyWithTargetInterface(
          typeof (ISignalTransmitter), Type.EmptyTypes, callbackChannel,
          ourGenerationOptions);
        // Bound to the workspace lifetime; WorkspaceHost returns an already registered client of
        // this type if one exists.
        myWorkspaceSignalService = myWorkspaceHost.GetDuplexService<ISignalReceiverRegistrationService>(
          myWorkspaceHost.LifetimeDefinition.Lifetime, transmitter);
      }
    }
    #endregion
  }
}
