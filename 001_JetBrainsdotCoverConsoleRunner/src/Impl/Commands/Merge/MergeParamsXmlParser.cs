/*
 * Reads merge settings from an XML fragment stored in the bag under "MergeXml". Each direct child
 * element is matched against its alias list: "Source" or "SourceDescriptors" adds sources,
 * "Output" or "OutputDescriptor" sets the output, and "TempDir" and "MergeType" set those values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JetBrains.dotCover.ConsoleRunner.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Merge
{
  internal class MergeParamsXmlParser : IParametersParser<MergeParams>
  {
    public const string MergeXmlArgumentName = "MergeXml";

    private static readonly IEnumerable<string> SourceElementNames = new[] { "Source", "SourceDescriptors" };
    private static readonly IEnumerable<string> OutputElementNames = new[] { "Output", "OutputDescriptor" };
    private static readonly IEnumerable<string> TempDirElementNames = new[] { "TempDir" };
    private static readonly IEnumerable<string> MergeTypeElementNames = new[] { "MergeType" };

    public void Parse(IParametersBag bag, MergeParams parameters)
    {
      // Without a MergeXml entry the parameters are left unchanged.
      if (!bag.ContainsKey(MergeXmlArgumentName))
        return;

      var mergeParamsNode = XmlParamsParserUtil.LoadXml(bag.GetValue(MergeXmlArgumentName));
      // Only direct children are examined and names are compared exactly, so an element nested
      // deeper or spelled with different case is ignored.
      foreach (XmlNode node in mergeParamsNode.ChildNodes)
      {
        if (SourceElementNames.Contains(node.Name))
          XmlParamsParserUtil.AddMultipleStringValues(parameters.Source, node);
        else if (OutputElementNames.Contains(node.Name))
          XmlParamsParserUtil.SetStringValue(parameters.Output, node);
        else if (TempDirElementNames.Contains(node.Name))
          XmlParamsParserUtil.SetStringValue(parameters.TempDir, node);
        else if (MergeTypeElementNames.Contains(node.Name))
          XmlParamsParserUtil.SetStringValue(parameters.MergeType, node);
      }
    }
  }
}
