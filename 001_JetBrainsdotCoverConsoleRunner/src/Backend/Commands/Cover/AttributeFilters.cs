/*
 * Wraps the array of attribute filter entries that both attribute parsers produce.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal sealed class AttributeFilters
  {
    public AttributeFilterEntry[] Filters
    {
      get; set;
    }
  }
}
