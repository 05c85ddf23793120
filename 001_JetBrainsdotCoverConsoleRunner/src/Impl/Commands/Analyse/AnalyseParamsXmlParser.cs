/*
 * Fills AnalyseParams from the XML file named by the AnalyseXml bag entry, and does nothing when
 * that entry is absent. Each direct child element of the loaded node is matched by name against
 * element-name sets taken from the cover and report parsers, plus two literal names. The first
 * matching branch decides which parameter it sets, and elements that match nothing are ignored.
 */
using System.Linq;
using System.Xml;
using JetBrains.dotCover.ConsoleRunner.Impl.Commands.Cover;
using JetBrains.dotCover.ConsoleRunner.Impl.Commands.Report;
using JetBrains.dotCover.ConsoleRunner.Impl.Parameters;
using JetBrains.dotCover.ConsoleRunner.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Analyse
{
  internal class AnalyseParamsXmlParser : IParametersParser<AnalyseParams>
  {
    /// <summary>
    /// Argument name for XML config path parameter.
    /// </summary>
    public const string AnalyseXmlArgumentName = "AnalyseXml";

    public void Parse(IParametersBag bag, AnalyseParams parameters)
    {
      // No config path means every parameter keeps its constructor default.
      if (!bag.ContainsKey(AnalyseXmlArgumentName))
        return;

      XmlNode xmlNode = XmlParamsParserUtil.LoadXml(bag.GetValue(AnalyseXmlArgumentName));
      // Only direct children are examined; elements nested deeper are not visited.
      foreach (XmlNode childNode in xmlNode.ChildNodes)
      {
        if (CoverageParamsXmlParser.TargetExecutableElementNames.Contains(childNode.Name))
        {
          XmlParamsParserUtil.SetStringValue(parameters.TargetExecutable, childNode);
        }
        else if (CoverageParamsXmlParser.TargetArgumentsElementNames.Contains(childNode.Name))
        {
          XmlParamsParserUtil.SetStringValue(parameters.TargetArguments, childNode);
        }
        else if (CoverageParamsXmlParser.TargetWorkingDirElementNames.Contains(childNode.Name))
        {
          XmlParamsParserUtil.SetStringValue(parameters.TargetWorkingDir, childNode);
        }
        else if (CoverageParamsXmlParser.TempDirElementNames.Contains(childNode.Name))
        {
          XmlParamsParserUtil.SetStringValue(parameters.TempDir, childNode);
        }
        else if (CoverageParamsXmlParser.FiltersElementNames.Contains(childNode.Name))
        {
          XmlParamsParserUtil.SetCoverageFiltersValue(parameters.Filters, childNode);
        }
        else if (CoverageParamsXmlParser.SymbolSearchPathElementNames.Contains(childNode.Name))
        {
          XmlParamsParserUtil.SetStringValue(parameters.SymbolSearchPath, childNode);
        }
        else if (CoverageParamsXmlParser.InheritConsoleElementNames.Contains(childNode.Name))
        {
          XmlParamsParserUtil.SetBoolValue(parameters.InheritConsole, childNode);
        }
        else if (CoverageParamsXmlParser.AnalyseTargetArgumentsElementNames.Contains(childNode.Name))
        {
          XmlParamsParserUtil.SetBoolValue(parameters.AnalyseTargetArguments, childNode);
        }
        else if (ReportParamsXmlParser.OutputElementNames.Contains(childNode.Name))
        {
          XmlParamsParserUtil.SetStringValue(parameters.Output, childNode);
        }
        else if (ReportParamsXmlParser.ReportTypeElementNames.Contains(childNode.Name))
        {
          XmlParamsParserUtil.SetStringValue(parameters.ReportType, childNode);
        }
        else if (childNode.Name == "IncludeEnvironmentSpecificInfo")
        {
          XmlParamsParserUtil.SetBoolValue(parameters.IncludeEnvironmentSpecificInfo, childNode);
        }
        else if (childNode.Name == "IncludeStatementInfo")
        {
          // IncludeStatementInfo has no field of its own. It is read into a temporary flag that
          // defaults to false, and only a true value has an effect.
          var includeStatementInfo = new ParameterValue<bool>(false, "default");
          XmlParamsParserUtil.SetBoolValue(includeStatementInfo, childNode);
          if (includeStatementInfo.Value)
          {
            // Switches the report type to "TeamCityXML" with origin "xml". Whichever of this
            // element and a ReportType element appears later in the file is applied last.
            parameters.ReportType.SetValue("TeamCityXML", "xml");
          }
        }
      }
    }
  }
}
