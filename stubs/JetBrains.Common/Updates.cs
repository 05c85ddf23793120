// Stand-in for the vendor's update-check service. It uses no network and always answers that no
// update is available.
namespace JetBrains.Common.Util.Updates
{
  public sealed class ProductDetails
  {
    public static readonly ProductDetails DotCoverConsole = new ProductDetails();
    public static readonly ProductDetails DotCoverConsoleUnderTeamCity = new ProductDetails();
    public static readonly ProductDetails DotCoverRemoteCoverageServer = new ProductDetails();
  }

  /// <summary>Tells the user of the answer; with no update available there is nothing to print.</summary>
  public sealed class ConsoleUpdatesHandler
  {
    public static readonly ConsoleUpdatesHandler Instance = new ConsoleUpdatesHandler();
  }

  public static class InstantUpdatesTracker
  {
    public static void CheckForUpdates(ProductDetails product, ConsoleUpdatesHandler handler) { }
  }
}
