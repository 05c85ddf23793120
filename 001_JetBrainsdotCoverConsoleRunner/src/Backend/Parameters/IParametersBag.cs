/*
 * Where a parameter came from, and the bag of raw parameters that commands consume by key aliases
 * or by position; what is left can be marked consumed or reported as unused.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  public enum ParameterOrigin
  {
    CommandLine,
    Xml
  }
}

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag
{
  public interface IParametersBag
  {
    [CanBeNull]
    IParametersBagEntry TryConsumeKeyed([NotNull] params string[] keyAliases);

    [CanBeNull]
    string TryConsumeNextNonKeyed();

    void MarkAllAsConsumed();

    void ReportUnusedParameters([NotNull] IMessageWriter messageWriter);
  }


  public interface IParametersBagEntry
  {
    ParameterOrigin Origin { get; }
    IEnumerable<string> Keys { get; }
  }
}
