/*
 * Supplies the server's settings: a port number, a root path for file storages, a host pool size,
 * several integer timeouts for host startup and waiting, and an inactivity period for file
 * storages.
 */
using System;
using JetBrains.Util;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend
{
    internal interface IServerConfigurationProvider
    {
        int PortNumber { get; }

        FileSystemPath PathToFileStorages { get; }

        int WorkspaceHostsPoolSize { get; }

        int WorkspaceHostInitializationTimeout { get; }

        int WorkspaceHostWaitTimeout { get; }

        int InitialTimeoutAfterFailedWorkspaceHostStart { get; }

        int MaxTimeoutAfterFailedWorkspaceHostStart { get; }

        TimeSpan AllowedFileStorageInactivityPeriod { get; }
    }
}
