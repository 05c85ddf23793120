/*
 * Holds the settings of a coverage run, each paired with the origin it came from. The constructor
 * gives every setting the origin "default". String and filter settings start null, while
 * InheritConsole and AnalyseTargetArguments start true. The bag and XML parsers later overwrite
 * these with values and their own origins. UpdateStrings lets a caller rewrite string settings,
 * told whether each is a path or an argument line.
 */
using System.Runtime.Serialization;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Impl.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Cover
{
  [DataContract(Namespace = "")]
  internal sealed class CoverageParams : IStringContainer
  {
    public CoverageParams()
    {
      TargetExecutable = new ParameterValue<string>(null, "default");
      TargetArguments = new ParameterValue<string>(null, "default");
      TargetWorkingDir = new ParameterValue<string>(null, "default");
      TempDir = new ParameterValue<string>(null, "default");
      Filters = new ParameterValue<CoverageFilters>(null, "default");
      SymbolSearchPath = new ParameterValue<string>(null, "default");
      Output = new ParameterValue<string>(null, "default");
      // Both booleans start true, so only an explicit false changes their value, though any
      // assignment still replaces the "default" origin.
      InheritConsole = new ParameterValue<bool>(true, "default");
      CoreLogMask = new ParameterValue<string>(null, "default");
      AnalyseTargetArguments = new ParameterValue<bool>(true, "default");
    }

    [NotNull]
    [DataMember]
    public IParameterValue<string> TargetExecutable { get; private set; }

    [NotNull]
    [DataMember]
    public IParameterValue<string> TargetArguments { get; private set; }

    [NotNull]
    [DataMember]
    public IParameterValue<string> TargetWorkingDir { get; private set; }

    [NotNull]
    [DataMember]
    public IParameterValue<string> TempDir { get; private set; }

    [NotNull]
    [DataMember]
    public IParameterValue<CoverageFilters> Filters { get; private set; }

    [NotNull]
    [DataMember]
    public IParameterValue<string> SymbolSearchPath { get; private set; }

    [NotNull]
    [DataMember]
    public IParameterValue<string> Output { get; private set; }

    [NotNull]
    [DataMember]
    public IParameterValue<bool> InheritConsole { get; private set; }

    [NotNull]
    [DataMember]
    public IParameterValue<string> CoreLogMask { get; private set; }

    [NotNull]
    [DataMember]
    public IParameterValue<bool> AnalyseTargetArguments { get; private set; }

    /// <summary>
    /// Visits six string settings: five tagged Path and TargetArguments tagged Arguments.
    /// CoreLogMask is not passed, so it is never rewritten here. A null updater does nothing.
    /// </summary>
    public void UpdateStrings(System.Action<IParameterValue<string>, StringParameterType> updater)
    {
      if (updater == null)
        return;

      updater(TargetExecutable, StringParameterType.Path);
      updater(TargetArguments, StringParameterType.Arguments);
      updater(TargetWorkingDir, StringParameterType.Path);
      updater(SymbolSearchPath, StringParameterType.Path);
      updater(TempDir, StringParameterType.Path);
      updater(Output, StringParameterType.Path);
    }
  }
}
