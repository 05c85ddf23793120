/*
 * Trims a string and passes null through, for use as an UpdateStrings updater.
 */
namespace JetBrains.dotCover.ConsoleRunner.Params
{
  internal class TrimUtil
  {
    public static string Trim(string source)
    {
      return source == null ? null : source.Trim();
    }
  }
}
