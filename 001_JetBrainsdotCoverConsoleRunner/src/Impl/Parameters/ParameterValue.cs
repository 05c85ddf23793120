/*
 * A mutable value with its origin, which defaults to the default origin; it can be serialized
 * through DataContractSerializer.
 */
using System.Runtime.Serialization;
using JetBrains.dotCover.ConsoleRunner.Impl.Commands.Cover;
using JetBrains.dotCover.ConsoleRunner.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Parameters
{
  /// <summary>
  /// The known types list the three closed forms so that DataContractSerializer can handle them
  /// when they are declared as the interface.
  /// </summary>
  [DataContract(Namespace = "")]
  [KnownType(typeof(ParameterValue<bool>))]
  [KnownType(typeof(ParameterValue<CoverageFilters>))]
  [KnownType(typeof(ParameterValue<string>))]
  internal class ParameterValue<T> : IParameterValue<T>
  {
    public ParameterValue(T value, string origin = ValueOrigins.Default)
    {
      Value = value;
      Origin = origin;
    }

    #region IParameterValue<T> Members

    [DataMember]
    public T Value { get; private set; }

    [DataMember]
    public string Origin { get; private set; }

    /// <summary>
    /// The value and origin are always replaced together.
    /// </summary>
    public void SetValue(T value, string origin)
    {
      Value = value;
      Origin = origin;
    }

    #endregion
  }
}
