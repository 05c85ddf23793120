/*
 * Base for parameters that read their value from the bag inside the constructor, so parse and
 * validation errors are thrown when the parameter object is created. HasValue records whether
 * anything was supplied. Value throws ValidationException through ValidateHasValue when nothing
 * was supplied.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Core;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal abstract class ParameterBase<TValue> : IParameter<TValue>
  {
    private readonly TValue myValue;
    protected ParameterBase([NotNull] string name, [NotNull] IParametersBag bag, [NotNull] Func<IParametersBag, Maybe<TValue>> tryGetValue)
    {
      ParameterName = name;
      // ValidationException and CommandExecutionException pass through unchanged. Any other
      // failure, such as a FormatException from parsing, is wrapped with the parameter name and
      // kept as the inner exception.
      try
      {
        var maybeParameterValue = tryGetValue(bag);
        HasValue = maybeParameterValue.HasValue;
        if (HasValue)
          myValue = maybeParameterValue.Value;
      }
      catch (ValidationException)
      {
        throw;
      }
      catch (CommandExecutionException)
      {
        throw;
      }
      catch (Exception ex)
      {
        throw new ValidationException("Parameter '" + name + "' has invalid value", ex);
      }
    }

    public string ParameterName { get; }
    public bool HasValue { get; }
    public TValue Value
    {
      get
      {
        this.ValidateHasValue();
        return myValue;
      }
    }
  }
}
