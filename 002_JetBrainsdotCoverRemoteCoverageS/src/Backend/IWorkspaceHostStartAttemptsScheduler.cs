/*
 * Yields an integer timeout after a failed host start, optionally derived from the previous one.
 */
namespace JetBrains.dotCover.RemoteCoverageServer.Backend
{
    public interface IWorkspaceHostStartAttemptsScheduler
    {
        int GetTimeoutAfterFailedStart();

        int GetTimeoutAfterFailedStart(int previousTimeout);
    }
}
