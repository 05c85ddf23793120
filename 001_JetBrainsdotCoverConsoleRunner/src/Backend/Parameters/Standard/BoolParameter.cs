using System;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Standard
{
  /// <summary>
  /// Optional boolean switch read from the bag under any of several names. The first name is the
  /// default Name, and the key actually found replaces it. Without an entry, Value keeps the
  /// default and IsExplicitlySet stays false. A key with no value means true, so a bare switch
  /// turns the option on; otherwise the text goes through bool.Parse, and invalid text becomes a
  /// ValidationException.
  /// </summary>
  internal class BoolParameter : IParameter<bool>
  {
    public BoolParameter([NotNull] IParametersBag bag, bool defaultValue, [NotNull] params string[] parameterNames)
    {
      if (bag == null)
        throw new ArgumentNullException(nameof(bag));
      if (parameterNames == null)
        throw new ArgumentNullException(nameof(parameterNames));
      if (parameterNames.IsEmpty())
        throw new Exception($"{nameof(parameterNames)} can't be empty");

      Name = parameterNames.First();
      Value = defaultValue;

      // Consumes the entry, so a later parameter cannot read the same key again.
      var entry = bag.TryConsumeKeyed(parameterNames);
      var key = entry?.Keys.FirstOrDefault();
      if (key == null)
        return;

      IsExplicitlySet = true;
      // SingleOrDefault throws if the entry carries more than one value.
      var value = entry.StringValues().SingleOrDefault();
      Name = key;

      // For example, a bare "HideAutoProperties" gives true, "false" gives false, and "maybe"
      // raises "Incorrect 'HideAutoProperties' value".
      Value = string.IsNullOrEmpty(value) ||
              ParameterProcessorEx.Apply(key, () => Value = bool.Parse(value));
    }

    /// <summary>
    /// Always true, because a default is always available.
    /// </summary>
    public bool HasValue => true;

    public bool Value { get; private set; }

    public string Name { get; }

    public bool IsExplicitlySet { get; }
  }
}
