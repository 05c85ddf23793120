/*
 * Holds the merge command's parsed settings as data-contract members: a list of sources plus temp
 * directory, output and merge type values. Temp directory and output start with null values. Merge
 * type starts as the text of MergeType.Ordinary, so the descriptor parses "Ordinary" when nothing
 * overrides it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Impl.Parameters;
using JetBrains.Profiler.Snapshot.Coverage.Interface;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Merge
{
  [DataContract]
  internal sealed class MergeParams : IStringContainer
  {
    public MergeParams()
    {
      Source = new List<IParameterValue<string>>();
      TempDir = new ParameterValue<string>(null, "default");
      Output = new ParameterValue<string>(null, "default");
      MergeType = new ParameterValue<string>(JetBrains.Profiler.Snapshot.Coverage.Interface.MergeType.Ordinary.ToString(), "default");
    }

    #region IStringContainer members
    public void UpdateStrings(Action<IParameterValue<string>, StringParameterType> updater)
    {
      // A null updater is ignored. Otherwise every source entry, then TempDir, then Output are
      // passed as paths, and MergeType is not passed at all.
      if (updater == null)
        return;
      foreach (var param in Source)
        updater(param, StringParameterType.Path);
      updater(TempDir, StringParameterType.Path);
      updater(Output, StringParameterType.Path);
    }
    #endregion

    [NotNull, DataMember]
    public IList<IParameterValue<string>> Source { get; private set; }

    [NotNull, DataMember]
    public IParameterValue<string> TempDir { get; private set; }

    [NotNull, DataMember]
    public IParameterValue<string> Output { get; private set; }

    [NotNull, DataMember]
    public IParameterValue<string> MergeType { get; private set; }
  }
}
