/*
 * Holds one coverage filter's module, class and function masks, each starting as "*" so a mask
 * that a parser leaves unset matches everything.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal sealed class CoverageFilterEntry
  {
    public CoverageFilterEntry()
    {
      ModuleMask = "*";
      ClassMask = "*";
      FunctionMask = "*";
    }

    public string ModuleMask { get; set;}

    public string ClassMask { get; set;}

    public string FunctionMask { get; set;}
  }
}
