/*
 * Marks this zone as requiring the console runner entry-point zone.
 */
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.dotCover.ConsoleRunner
{
    [ZoneMarker]
    public class ZoneMarker : IRequire<IConsoleRunnerEntryPointEnvZone> { }
}
