/*
 * Reports that a parameter is unavailable on the current runtime platform; ExceptionsHandler
 * handles it as a CommandExecutionException.
 */
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend
{
  internal class PlatformUnsupportedParameterException : CommandExecutionException
  {
    public PlatformUnsupportedParameterException(string parameterName) :
      base(
        $"The '{parameterName}' parameter is not supported on {PlatformUtil.RuntimePlatform}")
    {
    }
  }
}
