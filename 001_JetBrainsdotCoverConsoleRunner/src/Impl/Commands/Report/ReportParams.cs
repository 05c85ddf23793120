/*
 * Holds the report command's parsed settings as data-contract members. Source and output paths
 * start unset, the report type defaults to "XML", and the environment-specific info flag defaults
 * to true. UpdateStrings exposes only the two path values to a caller-supplied updater.
 */
using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Impl.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Report
{
  [DataContract(Namespace = "")]
  internal sealed class ReportParams : IStringContainer
  {
    public ReportParams()
    {
      Source = new ParameterValue<string>(null, "default");
      Output = new ParameterValue<string>(null, "default");
      ReportType = new ParameterValue<string>("XML", "default");
      IncludeEnvironmentSpecificInfo = new ParameterValue<bool>(true, "default");
    }

    #region IStringContainer Members

    public void UpdateStrings(Action<IParameterValue<string>, StringParameterType> updater)
    {
      // A null updater is ignored. Only Source and then Output are passed; ReportType is not.
      if (updater == null)
        return;
      updater(Source, StringParameterType.Path);
      updater(Output, StringParameterType.Path);
    }

    #endregion

    [DataMember, NotNull]
    public IParameterValue<string> Source { get; private set; }

    [DataMember, NotNull]
    public IParameterValue<string> Output { get; private set; }

    [DataMember, NotNull]
    public IParameterValue<string> ReportType { get; private set; }

    [DataMember, NotNull]
    public IParameterValue<bool> IncludeEnvironmentSpecificInfo { get; private set; }
  }
}
