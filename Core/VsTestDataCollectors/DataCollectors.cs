namespace JetBrains.dotCover.ConsoleRunner.VsTestDataCollectors
{
  /// <summary>
  /// In-process data collector that vstest loads from the patched run settings (by assembly
  /// qualified name and codebase); it reports session and test starts to the runner over TCP.
  /// </summary>
  public class TcpInProcDataCollector
  {
  }

  /// <summary>
  /// Data collector that vstest loads in place of the Microsoft Fakes collector and that hands its
  /// work on to the wrapped one.
  /// </summary>
  public class MsFakesDataCollectorWrapper
  {
  }
}
