/*
 * Fills a CoverageParams from XML supplied as the value of the bag's CoverageXml entry, and does
 * nothing when that entry is absent. XmlParamsParserUtil loads the value. Each child node of the
 * result is then matched by name against the alias lists, and the matching setting is assigned
 * through the same utility. Names found in no list are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Cover
{
  internal class CoverageParamsXmlParser : IParametersParser<CoverageParams>
  {
    public const string CoverageXmlArgumentName = "CoverageXml";

    /// <summary>
    /// Element names are compared case-sensitively, so "executable" does not match "Executable".
    /// </summary>
    public static readonly IEnumerable<string> TargetExecutableElementNames = new[] { "TargetExecutable", "Executable" };
    public static readonly IEnumerable<string> TargetArgumentsElementNames = new[] { "TargetArguments", "Arguments" };
    public static readonly IEnumerable<string> TargetWorkingDirElementNames = new[] { "TargetWorkingDir", "WorkingDir" };
    public static readonly IEnumerable<string> TempDirElementNames = new[] { "TempDir" };
    public static readonly IEnumerable<string> FiltersElementNames = new[] { "Filters" };
    public static readonly IEnumerable<string> SymbolSearchPathElementNames = new[] { "SymbolSearchPath" };
    public static readonly IEnumerable<string> InheritConsoleElementNames = new[] { "InheritConsole" };
    public static readonly IEnumerable<string> AnalyseTargetArgumentsElementNames = new[] { "AnalyseTargetArguments" };
    /// <summary>
    /// Three element names all feed the same Output setting.
    /// </summary>
    private static readonly IEnumerable<string> OutputElementNames=new []{"Output", "OutputSnapshot", "OutputDescriptor"};

    public void Parse([NotNull]IParametersBag bag, [NotNull]CoverageParams parameters)
    {
      // Only the CoverageXml key is read from the bag; every other setting comes from inside the
      // XML.
      if (!bag.ContainsKey(CoverageXmlArgumentName))
        return;

      var xml = XmlParamsParserUtil.LoadXml(bag.GetValue(CoverageXmlArgumentName));

      // Only direct children are examined. No name appears in two lists, so each node feeds at
      // most one setting.
      foreach (System.Xml.XmlNode node in xml.ChildNodes)
      {
        if (TargetExecutableElementNames.Contains(node.Name))
          XmlParamsParserUtil.SetStringValue(parameters.TargetExecutable, node);
        else if (TargetArgumentsElementNames.Contains(node.Name))
          XmlParamsParserUtil.SetStringValue(parameters.TargetArguments, node);
        else if (TargetWorkingDirElementNames.Contains(node.Name))
          XmlParamsParserUtil.SetStringValue(parameters.TargetWorkingDir, node);
        else if (TempDirElementNames.Contains(node.Name))
          XmlParamsParserUtil.SetStringValue(parameters.TempDir, node);
        else if (FiltersElementNames.Contains(node.Name))
          XmlParamsParserUtil.SetCoverageFiltersValue(parameters.Filters, node);
        else if (SymbolSearchPathElementNames.Contains(node.Name))
          XmlParamsParserUtil.SetStringValue(parameters.SymbolSearchPath, node);
        else if (InheritConsoleElementNames.Contains(node.Name))
          XmlParamsParserUtil.SetBoolValue(parameters.InheritConsole, node);
        else if (AnalyseTargetArgumentsElementNames.Contains(node.Name))
          XmlParamsParserUtil.SetBoolValue(parameters.AnalyseTargetArguments, node);
        else if (OutputElementNames.Contains(node.Name))
          XmlParamsParserUtil.SetStringValue(parameters.Output, node);
      }
    }
  }
}
