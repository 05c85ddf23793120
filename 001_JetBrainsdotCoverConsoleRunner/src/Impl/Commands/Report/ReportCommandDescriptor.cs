/*
 * Registers the report command as "report" or "r", with the XML argument "ReportXml". It validates
 * the parsed ReportParams and creates a ReportCommand. The report builder is looked up by type
 * name during validation, so an unknown type is rejected before any snapshot is read.
 */
using System.IO;
using JetBrains.ComponentModel;
using JetBrains.dotCover.ConsoleRunner.Commands;
using JetBrains.dotCover.ConsoleRunner.Parameters;
using JetBrains.dotCover.Reporting.Interface;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Report
{
  internal class ReportCommandDescriptor : ParamsBasedCommandDescriptor<ReportParams>
  {
    public static readonly ICommandDescriptor Instance = new ReportCommandDescriptor();

    private ReportCommandDescriptor()
      : base("report", "r", new HelpResource("ReportCommandHelp.txt"),
             new IParametersParser<ReportParams>[]
             {
               new ReportParamsXmlParser(), new ReportParamsBagParser()
             })
    {}

    protected override string XmlArgumentName
    {
      get { return "ReportXml"; }
    }

    protected override ReportParams CreateParams()
    {
      return new ReportParams();
    }

    protected override IValidatedCommand PrepareCommandWithGivenParams(ICommandExecutionContext context, ReportParams parameters)
    {
      if (string.IsNullOrEmpty(parameters.Source.Value))
        throw new ValidationException("Report source is not specified");
      if (string.IsNullOrEmpty(parameters.Output.Value))
        throw new ValidationException("Report output is not specified");
      // The output must be a file path; an existing directory with that name is rejected.
      if (Directory.Exists(parameters.Output.Value))
        throw new ValidationException("Value specified as report output is a directory. File name expected.");

      IReportBuilder reportBuilder = null;
      // The lookup needs the component container, so it runs through ShellExecutor and stores its
      // result in the captured local. With default ReportParams the requested type is "XML".
      context.ShellExecutor(componentContainer =>
                            {
                              var reportManager = componentContainer.GetComponent<IReportManager>();
                              reportBuilder = reportManager.GetReportBuilder(parameters.ReportType.Value);
                            });
      // A builder still null after the lookup stops validation with a ValidationException naming
      // the requested type.
      if (reportBuilder == null)
        throw new ValidationException(string.Format("Unknown report type: {0}", parameters.ReportType));
      return new ReportCommand(context, reportBuilder,
                               parameters.Source.Value,
                               parameters.Output.Value,
                               parameters.IncludeEnvironmentSpecificInfo.Value);
    }
  }
}
