/*
 * A typed setting paired with a label naming where it came from.
 */
namespace JetBrains.dotCover.ConsoleRunner.Impl.Parameters
{
  public interface IParameterValue<T>
  {
    T Value { get; }

    string Origin { get; }

    void SetValue(T value, string origin);
  }
}
