/*
 * Exposes a string-valued signal, ClientIsUnavailable, that other components can advise on.
 */
using JetBrains.DataFlow;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend
{
    internal interface IClientsAvailabilityTracker
    {
        ISignal<string> ClientIsUnavailable { get;  }
    }
}
