/*
 * Describes the 'analyse' command, whose prepared command chains cover, report and delete. Its
 * parameters come from an optional XML file given by the AnalyseXml argument.
 * PrepareCommandWithGivenParams copies them into the shared 'xml' bag and points all three steps
 * at one temporary file. Each step's descriptor then prepares its own command from that same
 * context. AnalyseParams holds the defaults and tells the base class which strings are paths or
 * argument strings for absolute-path conversion.
 */
using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Commands;
using JetBrains.dotCover.ConsoleRunner.Impl.Commands.Cover;
using JetBrains.dotCover.ConsoleRunner.Impl.Commands.Delete;
using JetBrains.dotCover.ConsoleRunner.Impl.Commands.Report;
using JetBrains.dotCover.ConsoleRunner.Impl.Parameters;
using JetBrains.dotCover.ConsoleRunner.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Analyse
{
  /// <summary>
  /// 'analyse' command descriptor.
  /// </summary>
  internal class AnalyseCommandDescriptor : ParamsBasedCommandDescriptor<AnalyseParams>
  {
    /// <summary>
    /// Single shared descriptor, registered in AvailableCommandsHolder; the constructor is private
    /// so no other instance exists.
    /// </summary>
    public static readonly ICommandDescriptor Instance = new AnalyseCommandDescriptor();

    private AnalyseCommandDescriptor()
      : base(
        name: "analyse",
        shortName: "a",
        help: new HelpResource("AnalyseCommandHelp.txt"),
        parametersParsers: new IParametersParser<AnalyseParams>[]
        {
          new AnalyseParamsXmlParser()
        })
    { }

    /// <summary>
    /// The one unnamed argument of 'analyse' is stored under this key, and the XML parser reads the
    /// config path from it.
    /// </summary>
    protected override string XmlArgumentName
    {
      get { return AnalyseParamsXmlParser.AnalyseXmlArgumentName; }
    }

    protected override AnalyseParams CreateParams()
    {
      return new AnalyseParams();
    }

    /// <summary>
    /// Runs after the base class has parsed and, if requested, path-converted the parameters.
    /// </summary>
    protected override IValidatedCommand PrepareCommandWithGivenParams(ICommandExecutionContext context, AnalyseParams parameters)
    {
      string intermediateDataFile;
      try
      {
        // GetTempFileName creates an empty file on disk and returns its path. A failure there
        // surfaces as a ValidationException rather than a raw IO error.
        intermediateDataFile = System.IO.Path.GetTempFileName();
      }
      catch (Exception ex)
      {
        throw new ValidationException("Failed to create intermediate files for 'analyse' command", ex);
      }

      // The cover, report and delete descriptors are later prepared from this same context, so
      // entries written here are what their parsers see.
      IEditableParametersBag xmlBag = context.ParametersBag.GetEditableBag("xml");
      xmlBag.SetValueIfDoesntExist("TargetExecutable", parameters.TargetExecutable.Value);
      xmlBag.SetValueIfDoesntExist("TargetArguments", parameters.TargetArguments.Value);
      xmlBag.SetValueIfDoesntExist("TargetWorkingDir", parameters.TargetWorkingDir.Value);
      xmlBag.SetValueIfDoesntExist("TempDir", parameters.TempDir.Value);
      // Filters default to null, so this key is written only when the XML supplied filters.
      if (parameters.Filters.Value != null)
      {
        xmlBag.SetValueIfDoesntExist("Filters", CoverageFiltersStringParser.Serialize(parameters.Filters.Value));
      }

      xmlBag.SetValueIfDoesntExist("SymbolSearchPath", parameters.SymbolSearchPath.Value);
      // Booleans are stored as text via ToString, giving "True" or "False".
      xmlBag.SetValueIfDoesntExist("InheritConsole", parameters.InheritConsole.Value.ToString());
      xmlBag.SetValueIfDoesntExist("AnalyseTargetArguments", parameters.AnalyseTargetArguments.Value.ToString());
      // CoverageOutput, ReportSource and DeleteSource all get the same temporary path. That is how
      // cover's output becomes report's input and then the file the delete step removes.
      xmlBag.SetValue("CoverageOutput", intermediateDataFile);
      xmlBag.SetValue("ReportSource", intermediateDataFile);
      // With no Output given, no ReportOutput entry is added here.
      if (!string.IsNullOrEmpty(parameters.Output.Value))
      {
        xmlBag.SetValueIfDoesntExist("ReportOutput", parameters.Output.Value);
      }

      xmlBag.SetValueIfDoesntExist("ReportType", parameters.ReportType.Value);
      xmlBag.SetValueIfDoesntExist("IncludeEnvironmentSpecificInfo", parameters.IncludeEnvironmentSpecificInfo.Value.ToString());
      xmlBag.SetValue("DeleteSource", intermediateDataFile);

      // All three commands are prepared from the same context, so each one parses the bag filled
      // above. The prepare steps run one after another; a failure here deletes the temp file.
      try
      {
        // Prepared in order cover, report, delete. If any of them throws, none of the three
        // commands is returned.
        IValidatedCommand coverCommand = CoverCommandDescriptor.Instance.PrepareCommand(context);
        IValidatedCommand reportCommand = ReportCommandDescriptor.Instance.PrepareCommand(context);
        IValidatedCommand deleteCommand = DeleteCommandDescriptor.Instance.PrepareCommand(context);

        return new AnalyseCommand(coverCommand, reportCommand, deleteCommand);
      }
      catch
      {
        // Removes the temporary file created above before rethrowing. The bare throw keeps the
        // original exception and stack trace.
        System.IO.File.Delete(intermediateDataFile);
        throw;
      }
    }

    /// <summary>
    /// Overrides the base hook, so the target argument string is path-converted unless the XML sets
    /// AnalyseTargetArguments to false (the default is true).
    /// </summary>
    protected override bool AnalyseTargetArguments(AnalyseParams parameters)
    {
      return parameters.AnalyseTargetArguments.Value;
    }
  }

  /// <summary>
  /// Parameters for 'analyse' command.
  /// </summary>
  [DataContract(Namespace = "")]
  internal sealed class AnalyseParams : IStringContainer
  {
    /// <summary>
    /// Every value starts with origin "default". Only values the XML sets can get origin "xml", and
    /// only those are resolved against the XML file's directory during path conversion.
    /// </summary>
    public AnalyseParams()
    {
      IncludeEnvironmentSpecificInfo = new ParameterValue<bool>(true, "default");
      TargetExecutable = new ParameterValue<string>(null, "default");
      TargetArguments = new ParameterValue<string>(null, "default");
      TargetWorkingDir = new ParameterValue<string>(null, "default");
      TempDir = new ParameterValue<string>(null, "default");
      Filters = new ParameterValue<CoverageFilters>(null, "default");
      SymbolSearchPath = new ParameterValue<string>(null, "default");
      // The report type is "XML" unless the config names another type or turns on
      // IncludeStatementInfo.
      ReportType = new ParameterValue<string>("XML", "default");
      InheritConsole = new ParameterValue<bool>(true, "default");
      AnalyseTargetArguments = new ParameterValue<bool>(true, "default");
      Output = new ParameterValue<string>(null, "default");
    }

    [DataMember]
    [NotNull]
    public IParameterValue<bool> IncludeEnvironmentSpecificInfo { get; private set; }

    [DataMember]
    [NotNull]
    public IParameterValue<string> TargetExecutable { get; private set; }

    [DataMember]
    [NotNull]
    public IParameterValue<string> TargetArguments { get; private set; }

    [DataMember]
    [NotNull]
    public IParameterValue<string> TargetWorkingDir { get; private set; }

    [DataMember]
    [NotNull]
    public IParameterValue<string> TempDir { get; private set; }

    [DataMember]
    [NotNull]
    public IParameterValue<CoverageFilters> Filters { get; private set; }

    [DataMember]
    [NotNull]
    public IParameterValue<string> SymbolSearchPath { get; private set; }

    [DataMember]
    [NotNull]
    public IParameterValue<string> ReportType { get; private set; }

    [DataMember]
    [NotNull]
    public IParameterValue<bool> InheritConsole { get; private set; }

    [DataMember]
    [NotNull]
    public IParameterValue<bool> AnalyseTargetArguments { get; private set; }

    [DataMember]
    [NotNull]
    public IParameterValue<string> Output { get; private set; }

    /// <summary>
    /// Passes each string parameter with its kind to the updater; a null updater does nothing.
    /// ReportType is not passed, so it is never path-converted.
    /// </summary>
    public void UpdateStrings(Action<IParameterValue<string>, StringParameterType> updater)
    {
      if (updater == null)
        return;

      updater(TargetExecutable, StringParameterType.Path);
      // Marked as Arguments, so it is only converted when AnalyseTargetArguments is true.
      updater(TargetArguments, StringParameterType.Arguments);
      updater(TargetWorkingDir, StringParameterType.Path);
      updater(SymbolSearchPath, StringParameterType.Path);
      updater(TempDir, StringParameterType.Path);
      updater(Output, StringParameterType.Path);
    }
  }
}
