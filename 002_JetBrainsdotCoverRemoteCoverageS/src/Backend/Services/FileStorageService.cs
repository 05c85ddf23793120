using JetBrains.Application.Threading;
using JetBrains.dotCover.RemoteCoverageServer.Api;
using JetBrains.dotCover.Shared.Logging;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend.Services
{
  /// <summary>
  /// Keeps the files that clients send in storage folders under PathToFileStorages, and drops a
  /// storage once its client is gone or it lies unused longer than the allowed inactivity period.
  /// </summary>
  internal class FileStorageService : IFileStorageService
  {
    private readonly Lifetime myLifetime;
    private readonly IServerConfigurationProvider myServerConfigurationProvider;
    private readonly FileStorageServiceSettingsProvider mySettingsProvider;
    private readonly IClientsAvailabilityTracker myClientsAvailabilityTracker;
    private readonly IThreading myThreading;
    private readonly ILoggerProvider myLoggerProvider;

    public FileStorageService(Lifetime lifetime, IServerConfigurationProvider serverConfigurationProvider,
      FileStorageServiceSettingsProvider settingsProvider, IClientsAvailabilityTracker clientsAvailabilityTracker,
      IThreading threading, ILoggerProvider loggerProvider)
    {
      myLifetime = lifetime;
      myServerConfigurationProvider = serverConfigurationProvider;
      mySettingsProvider = settingsProvider;
      myClientsAvailabilityTracker = clientsAvailabilityTracker;
      myThreading = threading;
      myLoggerProvider = loggerProvider;
    }
  }
}
