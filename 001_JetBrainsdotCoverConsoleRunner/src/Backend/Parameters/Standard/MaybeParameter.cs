/*
 * Base class for typed parameters. At construction it consumes the first bag entry that matches
 * any of the given names, runs the subclass's init function on that entry through
 * ParameterProcessorEx.Apply, and records whether a value came out. Reading Value is checked by
 * ValidateHasValue.
 */
#region

using System;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

#endregion

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Standard
{
  internal class MaybeParameter<T> : IParameter<T>
  {
    protected MaybeParameter(
      [NotNull] IParametersBag bag,
      [NotNull] Func<IParametersBagEntry, Common.Util.Maybe<T>> init,
      [NotNull] params string[] parameterNames)
    {
      if (bag == null)
        throw new ArgumentNullException(nameof(bag));

      if (init == null)
        throw new ArgumentNullException(nameof(init));

      if (parameterNames == null)
        throw new ArgumentNullException(nameof(parameterNames));

      // At least one name is needed, because the first name is the fallback Name.
      if (parameterNames.IsEmpty())
        throw new Exception("parameterNames can't be empty");

      Name = parameterNames.First();
      var entry = bag.TryConsumeKeyed(parameterNames);

      // When no key is present, HasValue stays false and Name keeps the first listed name.
      if (entry == null)
        return;

      // Name becomes the key actually given. For example, with names "SymbolSearchPath" and
      // "SymbolSearchPaths", if the user wrote the second one, Name is "SymbolSearchPaths".
      Name = entry.Keys.First();

      // The init call is wrapped by Apply with the resolved Name.
      var value = ParameterProcessorEx.Apply(Name, () => init(entry));
      HasValue = value.HasValue;

      if (HasValue)
      {
        // When there is no value, the field keeps default(T).
        _value = value.Value;
      }
    }

    public bool HasValue { get; }

    private readonly T _value;

    public T Value
    {
      get
      {
        this.ValidateHasValue();
        return _value;
      }
    }

    public string Name { get; }
  }
}
