/*
 * Starts the remote coverage server: it reads the port from configuration and builds a pool of WCF
 * hosts at that port's address. It registers six service contracts, each resolved from the shell
 * container, and starts the workspace hosts pool on the same lifetime. Only then does it open the
 * hosts, so no request can arrive before every service is added and the workspace pool is filling.
 * Actions added to the lifetime log progress messages when the server shuts down.
 */
using System.ServiceModel;
using JetBrains.Common.WCF.Host;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.RemoteCoverageServer.Api;
using JetBrains.dotCover.RemoteCoverageServer.Config;
using JetBrains.dotCover.RemoteCoverageServer.Infrastructure;
using JetBrains.DataFlow;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend
{
  internal static class RemoteCoverageServerStarter
  {
    public static void Start(Lifetime lifetime, ILightContainer shellContainer, IMessageWriter messageWriter)
    {
      var serverConfigurationProvider = shellContainer.GetComponent<IServerConfigurationProvider>();

      messageWriter.WriteMessage("Starting Remote Coverage Server on port {0}...", serverConfigurationProvider.PortNumber);
      
      var hostPool = new HostsPool(lifetime, RemoteCoverageServerAddressBuilder.GetServerAddress(serverConfigurationProvider.PortNumber));
      lifetime.AddAction(() => messageWriter.WriteMessage("Stopping services..."));

      hostPool.AddService(CreateServiceEntry<IVersionService>(shellContainer), addMetadataExchangeEndpoint: true);

      hostPool.AddService(CreateServiceEntry<IClientRegistrationService>(shellContainer), addMetadataExchangeEndpoint: true);

      // StreamedRequest lets file uploads stream instead of being buffered whole. Because
      // CreateServiceEntry enables reliable sessions only for Buffered transfer, this one service
      // runs without a reliable session.
      hostPool.AddService(CreateServiceEntry<IFileStorageService>(shellContainer, TransferMode.StreamedRequest), addMetadataExchangeEndpoint: true);

      hostPool.AddService(CreateServiceEntry<IWorkspaceHostsService>(shellContainer), addMetadataExchangeEndpoint: true);

      hostPool.AddService(CreateServiceEntry<IUnitTestLaunchControllersService>(shellContainer), addMetadataExchangeEndpoint: true);

      hostPool.AddService(CreateServiceEntry<ITaskRunnersService>(shellContainer), addMetadataExchangeEndpoint: true);

      var workspaceHostsPool = shellContainer.GetComponent<IWorkspaceHostsPool>();
      workspaceHostsPool.Start(lifetime);

      lifetime.AddAction(() => messageWriter.WriteMessage("Closing external storages..."));
      messageWriter.WriteMessage("Starting services...");
      // Open comes after every AddService call and after the workspace pool starts, so the server
      // is complete when it begins accepting requests.
      hostPool.Open();
      messageWriter.WriteMessage("Remote Coverage Server is ready to accept requests on port {0}.", serverConfigurationProvider.PortNumber);
    }

    /// <summary>
    /// Resolves the service instance from the container by its contract type and derives the
    /// relative address from that same type. ConcurrencyMode.Multiple lets WCF call one service
    /// instance on several threads at once, so implementations must handle concurrent calls.
    /// UseReliableSession is true only for the default Buffered mode; for example, the
    /// StreamedRequest file storage service gets false.
    /// </summary>
    private static ServiceEntry CreateServiceEntry<TContract>(ILightContainer shellContainer, TransferMode transferMode = TransferMode.Buffered)
    {
      var contractType = typeof(TContract);

      return new ServiceEntry
      {
        Service = shellContainer.GetComponent<TContract>(),
        ContractType = contractType,
        RelativeServiceAddress = RemoteCoverageServerServicesAddressHelper.GetRelativeServiceAddress(contractType),
        ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Multiple,
        TransferMode = transferMode,
        UseReliableSession = transferMode == TransferMode.Buffered
      };
    }
  }
}
