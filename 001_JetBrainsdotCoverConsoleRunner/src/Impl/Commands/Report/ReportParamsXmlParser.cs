/*
 * Reads report settings from an XML file whose path is stored under the ReportXml key in the bag;
 * without that key the parameters stay untouched. Each direct child of the root element is matched
 * by exact name and copied into its parameter with the XML origin. A repeated element therefore
 * overwrites the earlier one, and unknown elements are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JetBrains.dotCover.ConsoleRunner.Impl.Parameters;
using JetBrains.dotCover.ConsoleRunner.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Report
{
  internal class ReportParamsXmlParser : IParametersParser<ReportParams>
  {
    private static readonly string[] SourceElementNames = {"Source", "SourceDescriptor"};
    public static readonly IEnumerable<string> OutputElementNames = new[] { "Output", "OutputFile" };
    public const string ReportXmlArgumentName = "ReportXml";
    public static readonly IEnumerable<string> ReportTypeElementNames = new[] { "ReportType" };
    public const string IncludeEnvironmentSpecificInfoArgumentName = "IncludeEnvironmentSpecificInfo";
    public const string IncludeStatementInfoArgumentName = "IncludeStatementInfo";

    #region IParametersParser Members

    public void Parse(IParametersBag bag, ReportParams parameters)
    {
      if (bag.ContainsKey(ReportXmlArgumentName))
      {
        var root = XmlParamsParserUtil.LoadXml(bag.GetValue(ReportXmlArgumentName));
        foreach (XmlNode node in root.ChildNodes)
        {
          if (SourceElementNames.Contains(node.Name))
            XmlParamsParserUtil.SetStringValue(parameters.Source, node);
          else if (OutputElementNames.Contains(node.Name))
            XmlParamsParserUtil.SetStringValue(parameters.Output, node);
          else if (ReportTypeElementNames.Contains(node.Name))
            XmlParamsParserUtil.SetStringValue(parameters.ReportType, node);
          else if (node.Name == IncludeEnvironmentSpecificInfoArgumentName)
            XmlParamsParserUtil.SetBoolValue(parameters.IncludeEnvironmentSpecificInfo, node);
          else if (node.Name == IncludeStatementInfoArgumentName)
          {
            // A temporary value that defaults to false is parsed first, so an empty or false
            // element leaves the report type alone, and only true replaces it with a fixed type.
            // Example: a ReportType element set to X followed by IncludeStatementInfo true ends
            // with the fixed type; the reverse order ends with X.
            var includeStatementInfo = new ParameterValue<bool>(false);
            XmlParamsParserUtil.SetBoolValue(includeStatementInfo, node);
            if (includeStatementInfo.Value)
              parameters.ReportType.SetValue("TeamCityXML", ValueOrigins.Xml);
          }
        }
      }
    }

    #endregion
  }
}
