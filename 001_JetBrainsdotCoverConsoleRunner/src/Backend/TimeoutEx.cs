/*
 * Remaining-time arithmetic for timeouts.
 */
using System;
using System.Diagnostics;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend
{
  public static class TimeoutEx
  {
    /// <summary>
    /// Clamps at zero, so a 30-second span after 45 seconds elapsed gives TimeSpan.Zero, never a
    /// negative wait.
    /// </summary>
    public static TimeSpan SubtractElapsedTime(this TimeSpan span, Stopwatch stopwatch)
    {
      var timeLeft = span - stopwatch.Elapsed;
      return timeLeft < TimeSpan.Zero ? TimeSpan.Zero : timeLeft;
    }
  }
}
