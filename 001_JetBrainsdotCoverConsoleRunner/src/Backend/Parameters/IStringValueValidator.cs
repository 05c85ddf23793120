/*
 * Checks a string parameter value; by its contract annotation, a null value never returns
 * normally.
 */
using JetBrains.Annotations;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal interface IStringValueValidator
  {
    [ContractAnnotation("value: null => halt")]
    void Validate([CanBeNull] string value);
  }
}
