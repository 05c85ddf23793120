/*
 * One coverage filter as module, class and function masks; each defaults to "*", the same value
 * the string parser uses as its include-all mask.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal sealed class CoverageFilterEntry
  {
    public CoverageFilterEntry()
    {
      ModuleMask = "*";
      ClassMask = "*";
      FunctionMask = "*";
    }

    public string ModuleMask
    {
      get; set;
    }

    public string ClassMask
    {
      get; set;
    }

    public string FunctionMask
    {
      get; set;
    }
  }
}
