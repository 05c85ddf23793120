/*
 * Reports that a command is unavailable on the current runtime platform, and is handled like any
 * CommandExecutionException.
 */
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend
{
  internal class PlatformUnsupportedCommandException : CommandExecutionException
  {
    public PlatformUnsupportedCommandException(string commandName) :
      base($"The '{commandName}' command is not supported on {PlatformUtil.RuntimePlatform}")
    {
    }
  }
}
