using System;
using System.IO;
using JetBrains.Application.Threading;
using JetBrains.dotCover.RemoteCoverageServer.Api;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.Util;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend.Services
{
  /// <summary>
  /// Keeps the files that clients send in storage folders under PathToFileStorages, and drops a
  /// storage once its client is gone or it lies unused longer than the allowed inactivity period.
  /// </summary>
  internal class FileStorageService : IFileStorageService
  {
    /// <summary>How often inactive storages are looked for.</summary>
    private static readonly TimeSpan ourCleanupInterval = TimeSpan.FromMinutes(1);

    private readonly IServerConfigurationProvider myServerConfigurationProvider;
    private readonly FileStorageServiceSettingsProvider mySettingsProvider;
    private readonly ILogger myLogger;
    private readonly object myStoragesAccess = new object();
    private readonly object myDeletionAccess = new object();

    public FileStorageService(Lifetime lifetime, IServerConfigurationProvider serverConfigurationProvider,
      FileStorageServiceSettingsProvider settingsProvider, IClientsAvailabilityTracker clientsAvailabilityTracker,
      IThreading threading, ILoggerProvider loggerProvider)
    {
      myServerConfigurationProvider = serverConfigurationProvider;
      mySettingsProvider = settingsProvider;
      myLogger = loggerProvider.GetLogger(GetType());

      clientsAvailabilityTracker.ClientIsUnavailable.Advise(lifetime, DropStorage);
      // Storages left by an earlier run are dropped too, once inactive for the period.
      threading.QueueRecurring(lifetime, "DropInactiveFileStorages", ourCleanupInterval, DropInactiveStorages);
    }

    public string GetStorageFolder(string clientId) => UseStorage(clientId);

    public void UploadFile(FileUploadRequest request)
    {
      var path = GetFilePath(request.ClientId, request.RelativePath);
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      using (var file = File.Create(path))
        request.Content.CopyTo(file);
      myLogger.Trace("File '{0}' stored for client '{1}'", request.RelativePath, request.ClientId);
    }

    public Stream DownloadFile(string clientId, string relativePath)
    {
      var path = GetFilePath(clientId, relativePath);
      if (!File.Exists(path))
        throw new FileNotFoundException($"No file '{relativePath}' in the storage of client '{clientId}'");
      // Read whole, so no file stays open after the reply.
      return new MemoryStream(File.ReadAllBytes(path));
    }

    /// <summary>The client's storage folder, made if there is none; its last access is now.</summary>
    private string UseStorage(string clientId)
    {
      if (string.IsNullOrEmpty(clientId))
        throw new ArgumentException("No client id given");
      lock (myStoragesAccess)
      {
        var folder = mySettingsProvider.GetStorageFolder(clientId);
        if (folder.Length == 0)
        {
          folder = myServerConfigurationProvider.PathToFileStorages.Combine(Guid.NewGuid().ToString("N")).FullPath;
          mySettingsProvider.SetStorageFolder(clientId, folder);
          myLogger.Info("Storage of client '{0}' is '{1}'", clientId, folder);
        }
        Directory.CreateDirectory(folder);
        mySettingsProvider.SetLastAccessTimeUtc(clientId, DateTime.UtcNow);
        return folder;
      }
    }

    private string GetFilePath(string clientId, string relativePath)
    {
      var folder = UseStorage(clientId);
      var path = Path.GetFullPath(Path.Combine(folder, (relativePath ?? "").Replace('\\', '/')));
      if (!path.StartsWith(folder + Path.DirectorySeparatorChar))
        throw new ArgumentException($"'{relativePath}' is no path below the storage folder");
      return path;
    }

    private void DropStorage(string clientId)
    {
      lock (myStoragesAccess)
      {
        var folder = mySettingsProvider.GetStorageFolder(clientId);
        if (folder.Length == 0)
          return;
        mySettingsProvider.RemoveStorageFolderData(clientId);
        mySettingsProvider.AddUnusedFolder(folder);
      }
      myLogger.Info("Storage of client '{0}' dropped", clientId);
      DeleteUnusedFolders();
    }

    private void DropInactiveStorages()
    {
      foreach (var clientId in mySettingsProvider.GetStorageIds())
        if (DateTime.UtcNow - mySettingsProvider.GetLastAccessTimeUtc(clientId) > myServerConfigurationProvider.AllowedFileStorageInactivityPeriod)
          DropStorage(clientId);
      DeleteUnusedFolders();
    }

    /// <summary>A folder that can't be deleted yet (a file in use) is tried again at the next cleanup.</summary>
    private void DeleteUnusedFolders()
    {
      lock (myDeletionAccess)
        foreach (var folder in mySettingsProvider.GetUnusedFolders())
        {
          try
          {
            if (Directory.Exists(folder))
              Directory.Delete(folder, true);
            mySettingsProvider.RemoveUnusedFolder(folder);
          }
          catch (Exception e)
          {
            myLogger.Warn("Storage folder '{0}' not deleted yet: {1}", folder, e.Message);
          }
        }
    }
  }
}
