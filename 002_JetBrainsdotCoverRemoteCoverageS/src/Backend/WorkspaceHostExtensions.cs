/*
 * Adds a typed GetService that casts the host's untyped service lookup to TService.
 */
using JetBrains.Annotations;


namespace JetBrains.dotCover.RemoteCoverageServer.Backend
{
  internal static class WorkspaceHostExtensions
  {
    [CanBeNull]
    public static TService GetService<TService>([NotNull] this IWorkspaceHost workspaceHost)
    {
      return (TService) workspaceHost.GetService(typeof(TService));
    }
  }
}
