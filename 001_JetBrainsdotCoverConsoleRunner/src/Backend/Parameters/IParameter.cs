/*
 * A named parameter that may be absent; check HasValue before reading Value.
 */
using JetBrains.Annotations;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal interface IParameter<out TValue>
  {
    [NotNull]
    string ParameterName { get; }

    bool HasValue { get; }

    TValue Value { get; }
  }
}
