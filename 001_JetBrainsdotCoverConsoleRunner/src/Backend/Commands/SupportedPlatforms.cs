/*
 * Platform lists handed to command factories: All covers Windows, Linux and macOS, Windows covers
 * only Windows, and Unix covers Linux plus macOS.
 */
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands
{
	internal static class SupportedPlatforms
    {
		public static readonly PlatformUtil.Platform[] All =
		{
 			PlatformUtil.Platform.Windows,
 			PlatformUtil.Platform.Linux,
 			PlatformUtil.Platform.MacOsX,
 		}; 

		public static readonly PlatformUtil.Platform[] Windows =
		{ 
			PlatformUtil.Platform.Windows,
 		};

		public static readonly PlatformUtil.Platform[] Unix =
	 	{ 
	 		PlatformUtil.Platform.Linux,
		 	PlatformUtil.Platform.MacOsX,
		};
	}
}
