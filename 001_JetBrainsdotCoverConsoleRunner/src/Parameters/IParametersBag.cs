/*
 * Read access to named string parameters and the origin of each, plus a way to get a writer for a
 * given origin.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace JetBrains.dotCover.ConsoleRunner.Parameters
{
  public interface IParametersBag
  {
    bool ContainsKey([NotNull] string key);

    string GetValue([NotNull] string key);

    string GetOrigin([NotNull] string key);

    IEditableParametersBag GetEditableBag([NotNull] string origin);

    IDictionary<string, string> ToValueDictionary();
  }
}
