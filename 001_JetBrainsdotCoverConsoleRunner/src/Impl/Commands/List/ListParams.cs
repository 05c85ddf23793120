/*
 * Holds the list command's parsed settings as data-contract members: a list of source values and
 * one output value that starts with no value. UpdateStrings passes every string parameter to a
 * caller-supplied updater, tagged as a path.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Impl.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.List
{
  [DataContract(Namespace = "")]
  internal sealed class ListParams : IStringContainer
  {
    public ListParams()
    {
      Source = new List<IParameterValue<string>>();
      Output = new ParameterValue<string>(null, "default");
    }

    #region IStringContainer Members

    public void UpdateStrings(Action<IParameterValue<string>, StringParameterType> updater)
    {
      // A null updater makes this a no-op; otherwise Output is visited before every Source entry.
      if (updater == null)
        return;
      updater(Output, StringParameterType.Path);
      foreach (var param in Source)
        updater(param, StringParameterType.Path);
    }
    #endregion

    [DataMember, NotNull]
    public IList<IParameterValue<string>> Source { get; private set; }

    [DataMember, NotNull]
    public IParameterValue<string> Output { get; private set; }
  }
}
