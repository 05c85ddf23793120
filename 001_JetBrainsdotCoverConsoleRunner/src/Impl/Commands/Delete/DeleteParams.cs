/*
 * Holds the list of snapshot sources for the delete command; the list starts empty and is never
 * null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Impl.Parameters;
using JetBrains.dotCover.ConsoleRunner.Commands;


namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Delete
{
  [DataContract(Namespace = "")]
  internal sealed class DeleteParams : IStringContainer
  {
    public DeleteParams()
    {
      Source = new List<IParameterValue<string>>();
    }

    [DataMember, NotNull]
    public IList<IParameterValue<string>> Source { get; private set; }

    /// <summary>
    /// Every source is passed to the updater as a Path, and a null updater does nothing.
    /// </summary>
    public void UpdateStrings(Action<IParameterValue<string>, StringParameterType> updater)
    {
      if (updater==null)
      {
        return;
      }
      foreach (var param in Source)
      {
        updater(param, StringParameterType.Path);
      }
    }
  }
}
