/*
 * A pool that is started under a lifetime and hands out workspace hosts on request.
 */
using JetBrains.DataFlow;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend
{
    internal interface IWorkspaceHostsPool
    {
        void Start(Lifetime lifetime);

        IWorkspaceHost GetWorkspaceHost();
    }
}
