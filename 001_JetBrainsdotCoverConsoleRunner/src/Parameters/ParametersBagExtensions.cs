/*
 * Convenience reads and writes over parameter bags that avoid exceptions for absent keys.
 */
using JetBrains.Annotations;

namespace JetBrains.dotCover.ConsoleRunner.Parameters
{
  public static class ParametersBagExtensions
  {
    public static void SetValueIfDoesntExist(
      [NotNull] this IEditableParametersBag bag,
      [NotNull] string key,
      [NotNull] string value)
    {
      // An existing value is kept together with its origin; only absent keys are written.
      if (!bag.ContainsKey(key))
        bag.SetValue(key, value);
    }

    public static string GetValueOrDefault(
      [NotNull] this IParametersBag bag,
      [NotNull] string key,
      [CanBeNull] string defaultValue)
    {
      return bag.ContainsKey(key) ? bag.GetValue(key) : defaultValue;
    }

    [CanBeNull]
    public static string GetValueOrNull(
      [NotNull] this IParametersBag bag,
      [NotNull] string key)
    {
      // An absent key yields null instead of an exception.
      return bag.ContainsKey(key) ? bag.GetValue(key) : null;
    }
  }
}
