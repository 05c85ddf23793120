/*
 * Holds one attribute filter's class mask, which defaults to "*" when unset.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal sealed class AttributeFilterEntry
  {
    public AttributeFilterEntry()
    {
      ClassMask = "*";
    }

    public string ClassMask
    {
      get; set;
    }
  }
}
