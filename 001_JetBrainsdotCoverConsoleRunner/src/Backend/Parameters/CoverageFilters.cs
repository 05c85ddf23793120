/*
 * Pairs the include and exclude filter entries; either array stays null when the source supplied
 * none.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal sealed class CoverageFilters
  {
    public CoverageFilterEntry[] IncludeFilters { get; set;}

    public CoverageFilterEntry[] ExcludeFilters { get; set; }
  }
}
