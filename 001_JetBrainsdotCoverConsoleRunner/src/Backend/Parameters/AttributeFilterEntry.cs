/*
 * Holds one attribute filter's class mask, which starts as the match-all "*".
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal sealed class AttributeFilterEntry
  {
    public AttributeFilterEntry()
    {
      ClassMask = "*";
    }

    public string ClassMask { get; set; }
  }
}
