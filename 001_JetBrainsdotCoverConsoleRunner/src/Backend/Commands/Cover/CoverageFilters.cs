/*
 * Include and exclude filter arrays; either may be null when its source gives none.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal sealed class CoverageFilters
  {
    public CoverageFilterEntry[] IncludeFilters
    {
      get; set;
    }

    public CoverageFilterEntry[] ExcludeFilters
    {
      get; set;
    }
  }
}
