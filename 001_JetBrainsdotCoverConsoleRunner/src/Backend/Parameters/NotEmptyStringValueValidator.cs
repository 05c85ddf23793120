/*
 * Rejects null or empty strings with a ValidationException that names the parameter;
 * StringParameter runs it against its single value.
 */
using JetBrains.Annotations;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class NotEmptyStringValueValidator : IStringValueValidator
  {
    private readonly string myParameterName;
    public NotEmptyStringValueValidator([NotNull] string parameterName)
    {
      myParameterName = parameterName;
    }

    public void Validate([CanBeNull] string value)
    {
      if (StringUtil.IsNullOrEmpty(value))
        throw new ValidationException("'" + myParameterName + "' value can't be empty");
    }
  }
}
