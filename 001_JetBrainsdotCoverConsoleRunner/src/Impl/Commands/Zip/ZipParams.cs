/*
 * Source and output paths for the zip command; both start as null with the default origin until a
 * parser sets them.
 */
using System.Runtime.Serialization;
using JetBrains.dotCover.ConsoleRunner.Impl.Parameters;
using JetBrains.Annotations;
using JetBrains.Util;
using System;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Zip
{
  [DataContract(Namespace = "")]
  internal class ZipParams : IStringContainer
  {
    public ZipParams()
    {
      Source = new ParameterValue<string>(null);
      Output = new ParameterValue<string>(null);
    }

    [NotNull]
    [DataMember]
    public IParameterValue<string> Source { get; private set; }

    [NotNull]
    [DataMember]
    public IParameterValue<string> Output { get; private set; }

    /// <summary>
    /// Both values are passed to the updater as paths, and a null updater does nothing.
    /// </summary>
    public void UpdateStrings(Action<IParameterValue<string>, StringParameterType> updater)
    {
      if (updater == null) return;
      updater(Source, StringParameterType.Path);
      updater(Output, StringParameterType.Path);
    }
  }
}
