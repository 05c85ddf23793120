/*
 * A parameters bag that also accepts writes, each tagged with the bag's own origin.
 */
namespace JetBrains.dotCover.ConsoleRunner.Parameters
{
  public interface IEditableParametersBag : IParametersBag
  {
    void SetValue(string key, string value);
  }
}
