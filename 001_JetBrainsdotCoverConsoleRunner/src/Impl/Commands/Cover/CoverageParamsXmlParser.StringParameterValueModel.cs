/*
 * Reads cover settings from an XML file whose path is given under the "CoverageXml" bag key. Parse
 * returns without changes when the key is absent and rejects a path to a missing file. Otherwise
 * it loads the document through XmlParamsParserUtil and walks the children of the returned node,
 * dispatching on element name to the matching CoverageParams setting. Element names not listed in
 * the switch are ignored. ParseFilters and ParseFilter build the filters into a CoverageFilters
 * value with separate include and exclude lists.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using JetBrains.dotCover.ConsoleRunner.Parameters;
using JetBrains.dotCover.ConsoleRunner.Impl.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Cover
{
  internal class CoverageParamsXmlParser : IParametersParser<CoverageParams>
  {
    public const string CoverageXmlArgumentName = "CoverageXml";

    private const string TargetExecutableElementName = "TargetExecutable";
    private const string TargetArgumentsElementName = "TargetArguments";
    private const string TargetWorkingDirElementName = "TargetWorkingDir";
    private const string OutputElementName = "Output";
    private const string FiltersElementName = "Filters";
    private const string IncludeFiltersElementName = "IncludeFilters";
    private const string FilterElementName = "Filter";
    private const string ExcludeFiltersElementName = "ExcludeFilters";
    private const string CoreLogMaskElementName = "CoreLogMask";
    private const string TempDirElementName = "TempDir";
    private const string InheritConsoleElementName = "InheritConsole";
    private const string AnalyseArgumentsElementName = "AnalyseArguments";
    private const string SymbolSearchPathElementName = "SymbolSearchPath";

    public void Parse(IParametersBag bag, CoverageParams parameters)
    {
      if (!bag.ContainsKey(CoverageXmlArgumentName))
      {
        return;
      }
      string configFilePath = bag.GetValue(CoverageXmlArgumentName);
      FileInfo configFile = new FileInfo(configFilePath);
      // FileInfo.Exists is false for a directory, so a directory path is rejected here as well.
      if (!configFile.Exists)
      {
        throw new ValidationException(String.Format( "Specified configuration file does not exist. Fill full path to configuration xml-file in {0} parameter.", CoverageXmlArgumentName));
      }

      XmlNode node = XmlParamsParserUtil.LoadXml(configFilePath);              
      foreach (XmlNode childNode in node.ChildNodes)
      {
        switch (childNode.Name)
        {
          case TargetExecutableElementName:
            XmlParamsParserUtil.AddStringValue(parameters.TargetExecutable, childNode);
            break;

          case TargetArgumentsElementName:
            XmlParamsParserUtil.AddStringValue(parameters.TargetArguments, childNode);
            break;

          case TargetWorkingDirElementName:
            XmlParamsParserUtil.AddStringValue(parameters.TargetWorkingDir, childNode);
            break;

          case OutputElementName:
            XmlParamsParserUtil.AddStringValue(parameters.Output, childNode);
            break;

          case FiltersElementName:
            ParseFilters(childNode, parameters.Filters);
            break;

          // The flag is read from the element's value attribute. bool.Parse accepts only "true" or
          // "false" in any letter case and throws FormatException for other text.
          case AnalyseArgumentsElementName:
            parameters.AnalyseTargetArguments.SetValue(bool.Parse(childNode.Attributes[XmlParamsParserUtil.ValueAttributeName].Value));            
            break;

          case CoreLogMaskElementName:
            XmlParamsParserUtil.AddStringValue(parameters.CoreLogMask, childNode);
            break;

          case TempDirElementName:
            XmlParamsParserUtil.AddStringValue(parameters.TempDir, childNode);
            break;

          case InheritConsoleElementName:
            parameters.InheritConsole.SetValue(bool.Parse(childNode.Attributes[XmlParamsParserUtil.ValueAttributeName].Value));
            break;

          case SymbolSearchPathElementName:
            XmlParamsParserUtil.AddMultipleStringValues(parameters.SymbolSearchPath, childNode);
            break;
        }
      }
    }

    /// <summary>
    /// Filter elements are gathered from every IncludeFilters child and every ExcludeFilters child,
    /// so several groups of one kind are concatenated in document order, and non-Filter children of
    /// a group are skipped. Both arrays are always set, possibly empty. A Filters element without
    /// IncludeFilters therefore yields an empty include list, not the include-all fallback that
    /// CoverCommandDescriptor uses for a null list.
    /// </summary>
    private static void ParseFilters(XmlNode filtersNode, IParameterValue<CoverageFilters> parameterValue)
    {
      var includeFilters =
        filtersNode.ChildNodes.OfType<XmlNode>().Where(node => node.Name.Equals(IncludeFiltersElementName)).SelectMany(node => node.ChildNodes.OfType<XmlNode>()).Where(node => node.Name.Equals(FilterElementName)).Select(ParseFilter).ToArray();

      var excludeFilters = filtersNode.ChildNodes.OfType<XmlNode>().Where(node => node.Name.Equals(ExcludeFiltersElementName)).SelectMany(node => node.ChildNodes.OfType<XmlNode>()).Where(node => node.Name.Equals(FilterElementName)).Select(ParseFilter).ToArray();
      var coverageFilters = new CoverageFilters {IncludeFilters = includeFilters, ExcludeFilters = excludeFilters};
      parameterValue.SetValue(coverageFilters);
    }

    /// <summary>
    /// Starts from FilterEntry's "*" defaults, so a missing mask element keeps "*". A repeated mask
    /// element overwrites the earlier one, and other children are ignored.
    /// </summary>
    private static FilterEntry ParseFilter(XmlNode node)
    {
      var filter = new FilterEntry();
      foreach (XmlNode child in node.ChildNodes.OfType<XmlNode>())
      {
        switch (child.Name)
        {
          case "ModuleMask":
            filter.ModuleMask = child.InnerText;
            break;

          case "ClassMask":
            filter.ClassMask = child.InnerText;
            break;

          case "FunctionMask":
            filter.FunctionMask = child.InnerText;
            break;
        }
      }
      return filter;
    }
  }
}
