/*
 * Path-list separators: only ';' on Windows, where ':' follows drive letters, and both ':' and ';'
 * on other systems.
 */
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal static class OSDependentConstants
  {
    public static readonly string[] PathsSeparators = PlatformUtil.IsRunningUnderWindows
      ? new[] { ";" }
      : new[] { ":", ";" };
  }
}
