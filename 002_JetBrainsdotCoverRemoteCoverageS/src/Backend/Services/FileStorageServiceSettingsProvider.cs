/*
 * Persists a set of unused folder paths and, for each storage id, its folder and last access time
 * in UTC. Everything is held in memory and written to a binary file after every change. The
 * constructor loads the file, and each public member takes one lock, so callers on different
 * threads see a consistent state. Save and Load both run inside CatchSilent. Getters return array
 * copies, so callers can enumerate them after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.dotCover.Shared.Logging;
using JetBrains.Profiler.Util.IO;
using JetBrains.Util;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend.Services
{
  [ShellComponent]
  internal class FileStorageServiceSettingsProvider
  {
    /// <summary>
    /// A relative name, so the file is resolved against the process's current directory.
    /// </summary>
    private const string FileName = "RemoteCoverageServer.data";
    [NotNull] private readonly ILogger myLogger;
    [NotNull] private readonly object myLock = new object();
    /// <summary>
    /// A HashSet, so adding the same folder twice keeps a single entry and it is written once.
    /// </summary>
    [NotNull] private readonly ICollection<string> myUnusedFolders = new HashSet<string>();
    [NotNull] private readonly IDictionary<string, StorageFolderData> myStorageFolders = new Dictionary<string, StorageFolderData>();

    public FileStorageServiceSettingsProvider([NotNull] ILoggerProvider loggerProvider)
    {
      if (loggerProvider == null)
        throw new ArgumentNullException(nameof(loggerProvider));
      myLogger = loggerProvider.GetLogger(GetType());
      // Load runs before the object is handed out, so an existing file is read before any setter
      // can overwrite it with a Save.
      Load();
    }

    public void Cleanup()
    {
      // Only the file is deleted; the in-memory state stays, and the next Save writes it all back.
      myLogger.CatchIgnore(() => File.Delete(FileName));
    }

    public void AddUnusedFolder([NotNull] string folder)
    {
      lock (myLock)
      {
        myUnusedFolders.Add(folder);
        Save();
      }
    }

    [NotNull]
    public IEnumerable<string> GetUnusedFolders()
    {
      lock (myLock)
        return myUnusedFolders.ToArray();
    }

    public void RemoveUnusedFolder([NotNull] string folder)
    {
      lock (myLock)
      {
        myUnusedFolders.Remove(folder);
        Save();
      }
    }

    public void SetStorageFolder([NotNull] string storageId, [NotNull] string folder)
    {
      lock (myLock)
      {
        // An unknown id gets a placeholder with an empty folder and DateTime.MinValue. So calling
        // SetLastAccessTimeUtc first leaves a record whose folder is still empty.
        var storageFolderData =
          myStorageFolders.GetOrCreateValue(storageId, () => new StorageFolderData(string.Empty, DateTime.MinValue));
        storageFolderData.StorageFolder = folder;
        Save();
      }
    }

    public void SetLastAccessTimeUtc([NotNull] string storageId, DateTime time)
    {
      lock (myLock)
      {
        var storageFolderData =
          myStorageFolders.GetOrCreateValue(storageId, () => new StorageFolderData(string.Empty, DateTime.MinValue));
        storageFolderData.LastAccessTimeUtc = time;
        Save();
      }
    }

    [NotNull]
    public string GetStorageFolder([NotNull] string storageId)
    {
      lock (myLock)
      {
        // An unknown id returns the same empty string as a placeholder record, so callers cannot
        // tell the two apart.
        if (!myStorageFolders.TryGetValue(storageId, out var storageFolderData))
          return string.Empty;
        
        return storageFolderData.StorageFolder;
      }
    }

    public DateTime GetLastAccessTimeUtc([NotNull] string storageId)
    {
      lock (myLock)
      {
        if (!myStorageFolders.TryGetValue(storageId, out var storageFolderData))
          return DateTime.MinValue;
        
        return storageFolderData.LastAccessTimeUtc;
      }
    }

    [NotNull]
    public IEnumerable<string> GetStorageIds()
    {
      lock (myLock)
        return myStorageFolders.Keys.ToArray();
    }

    public void RemoveStorageFolderData([NotNull] string storageId)
    {
      lock (myLock)
      {
        myStorageFolders.Remove(storageId);
        Save();
      }
    }

    /// <summary>
    /// Rewrites the whole state each time. Every caller holds myLock, which keeps the collections
    /// from changing while they are enumerated here.
    /// </summary>
    private void Save()
    {
      myLogger.CatchSilent(() =>
      {
        using (var binaryWriter = new BinaryWriter(File.OpenWrite(FileName)))
        {
          // Layout: the unused folder count, then each folder string; then the record count, then
          // for each record its id, folder and Int64 ticks.
          binaryWriter.Write(myUnusedFolders.Count);
          foreach (var unusedFolder in myUnusedFolders)
            StringIO<UTF8Encoding>.Write(binaryWriter, unusedFolder);

          binaryWriter.Write(myStorageFolders.Count);
          foreach (var keyValuePair in myStorageFolders)
          {
            StringIO<UTF8Encoding>.Write(binaryWriter, keyValuePair.Key);
            StringIO<UTF8Encoding>.Write(binaryWriter, keyValuePair.Value.StorageFolder);
            // Only Ticks is stored, not DateTimeKind, so a loaded value has Kind Unspecified even
            // though it holds UTC.
            binaryWriter.Write(keyValuePair.Value.LastAccessTimeUtc.Ticks);
          }
        }
      });
    }

    /// <summary>
    /// Reads the fields in exactly the order Save writes them. If an exception stops the read
    /// partway, for example on a truncated file or a duplicate id passed to Add, CatchSilent
    /// handles it and whatever was read before stays in the collections.
    /// </summary>
    private void Load()
    {
      myLogger.CatchSilent(() =>
      {
        if (!File.Exists(FileName))
          return;
        
        using (var binaryReader = new BinaryReader(File.OpenRead(FileName)))
        {
          {
            var unusedFoldersCount = binaryReader.ReadInt32();
            for (var i = 0; i < unusedFoldersCount; i++)
              myUnusedFolders.Add(StringIO<UTF8Encoding>.ReadString(binaryReader));
          }

          {
            var itemCount = binaryReader.ReadInt32();
            for (var i = 0; i < itemCount; i++)
            {
              var storageId = StringIO<UTF8Encoding>.ReadString(binaryReader);
              var folder = StringIO<UTF8Encoding>.ReadString(binaryReader);
              var lastAccessTimeUtc = new DateTime(binaryReader.ReadInt64());
              myStorageFolders.Add(storageId, new StorageFolderData(folder, lastAccessTimeUtc));
            }
          }
        }
      });
    }

    /// <summary>
    /// A mutable record kept in the dictionary, so setters change it in place instead of replacing
    /// the entry.
    /// </summary>
    private class StorageFolderData
    {
      public StorageFolderData(string storageFolder, DateTime lastAccessTimeUtc)
      {
        StorageFolder = storageFolder;
        LastAccessTimeUtc = lastAccessTimeUtc;
      }

      [NotNull]
      public string StorageFolder { get; set; }

      public DateTime LastAccessTimeUtc { get; set; }
    }
  }
}
