// Stand-in for the vendor's update-check service. It uses no network and always answers that no
// update is available.
namespace JetBrains.Common.Util.Updates
{
  public sealed class ProductDetails
  {
    private ProductDetails(string name) { Name = name; }

    public string Name { get; }

    public static readonly ProductDetails DotCoverConsole = new ProductDetails("dotCover Console Runner");
    public static readonly ProductDetails DotCoverConsoleUnderTeamCity = new ProductDetails("dotCover Console Runner (TeamCity)");
    public static readonly ProductDetails DotCoverRemoteCoverageServer = new ProductDetails("dotCover Remote Coverage Server");
  }

  public interface IUpdatesHandler
  {
    void OnNoUpdates(ProductDetails product);
  }

  /// <summary>Tells the user of the answer; with no update available there is nothing to print.</summary>
  public sealed class ConsoleUpdatesHandler : IUpdatesHandler
  {
    public static readonly ConsoleUpdatesHandler Instance = new ConsoleUpdatesHandler();

    public void OnNoUpdates(ProductDetails product)
    {
    }
  }

  public static class InstantUpdatesTracker
  {
    public static void CheckForUpdates(ProductDetails product, IUpdatesHandler handler) => handler.OnNoUpdates(product);
  }
}
