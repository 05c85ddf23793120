/*
 * Holds every setting of the cover command as a data-contract object that the XML and bag parsers
 * fill and CoverCommandDescriptor validates. Each setting is an IParameterValue wrapper created in
 * the constructor, so parsers only assign values and no property is null. UpdateStrings lets a
 * caller rewrite the string settings in one pass, telling it which kind of string each one is.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Commands;
using JetBrains.dotCover.ConsoleRunner.Parameters;
using JetBrains.dotCover.ConsoleRunner.Impl.Parameters;
using System.Runtime.Serialization;


namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Cover
{
  [DataContract(Namespace = "")]
  internal sealed class CoverageParams : IStringContainer
  {
    public CoverageParams([NotNull] string workingDirectory)
    {
      // The working directory is pre-seeded with the current directory, or with the directory
      // passed to the constructor; the symbol search path starts as an empty list, every other
      // setting empty, and InheritConsole and AnalyseTargetArguments true.
      TargetExecutable = new StringParameterValue(null, string.Empty);
      TargetArguments = new StringParameterValue(null, string.Empty);
      TargetWorkingDir = new StringParameterValue(workingDirectory, string.Empty);
      Output = new StringParameterValue(null, string.Empty);
      Filters = new ParameterValue<CoverageFilters>(null, string.Empty);
      AnalyseTargetArguments = new ParameterValue<bool>(true, string.Empty);
      CoreLogMask = new StringParameterValue(null, string.Empty);
      TempDir = new StringParameterValue(null, string.Empty);
      InheritConsole = new ParameterValue<bool>(true, string.Empty);
      SymbolSearchPath = new ParameterValue<IEnumerable<string>>(new string[0], string.Empty);
    }

    /// <summary>
    /// Resolves "." at construction time, so the default working directory is the process's current
    /// directory when the parameters are created.
    /// </summary>
    public CoverageParams() : this(Path.GetFullPath("."))
    {
    }

    [DataMember]
    public IParameterValue<string> TargetExecutable { get; private set; }

    [DataMember]
    public IParameterValue<string> TargetArguments { get; private set; }

    [DataMember]
    public IParameterValue<string> TargetWorkingDir { get; private set; }

    [DataMember]
    public IParameterValue<string> Output { get; private set; }

    [DataMember]
    public IParameterValue<CoverageFilters> Filters { get; private set; }

    [DataMember]
    public IParameterValue<bool> AnalyseTargetArguments { get; private set; }

    [DataMember]
    public IParameterValue<string> CoreLogMask { get; private set; }

    [DataMember]
    public IParameterValue<string> TempDir { get; private set; }

    [DataMember]
    public IParameterValue<bool> InheritConsole { get; private set; }

    [DataMember]
    public IParameterValue<IEnumerable<string>> SymbolSearchPath { get; private set; }

    #region IStringContainer Members

    /// <summary>
    /// Visits only the six string settings. The four paths (executable, working directory, output
    /// and temp directory) are passed as Path, the target arguments as TargetArguments, and the
    /// core log mask as LogMask. Filters, the two flags and the symbol search path are not visited,
    /// and a null updater is a no-op.
    /// </summary>
    public void UpdateStrings(Action<IParameterValue<string>, StringParameterType> updater)
    {
      if (updater == null)
      {
        return;
      }
      updater(TargetExecutable, StringParameterType.Path);
      updater(TargetArguments, StringParameterType.TargetArguments);
      updater(TargetWorkingDir, StringParameterType.Path);
      updater(Output, StringParameterType.Path);
      updater(TempDir, StringParameterType.Path);
      updater(CoreLogMask, StringParameterType.LogMask);
    }

    #endregion
  }
}
