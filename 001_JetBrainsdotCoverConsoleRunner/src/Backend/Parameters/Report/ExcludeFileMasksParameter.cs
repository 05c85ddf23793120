/*
 * Reads the ExcludeFileMasks parameter as a sequence of mask strings, taken either from a
 * command-line entry or from the Mask child elements of an XML entry. When the XML holds no usable
 * mask, the parameter is left with no value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JetBrains.Annotations;
using JetBrains.Common.Util;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Standard;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Report
{
  internal class ExcludeFileMasksParameter : MaybeParameter<IEnumerable<string>>
  {
    [NotNull] private static readonly string[] ourParameterNames = {"ExcludeFileMasks"};

    private const string EntryName = "Mask";

    public ExcludeFileMasksParameter([NotNull] IParametersBag bag)
      : base(bag, Init, ourParameterNames)
    {
    }

    private static Maybe<IEnumerable<string>> Init(IParametersBagEntry entry)
    {
      switch (entry)
      {
        case CommandLineParametersBagEntry entryCmd:
          return StringsParameter.Split(entryCmd);
        case XmlParametersBagEntry entryXml:
          List<string> values = new List<string>();
          foreach (XmlNode childNode in entryXml.Values().SelectMany(n => n.ChildNodes.Cast<XmlNode>()))
          {
            if (childNode.NodeType != XmlNodeType.Element ||
                !string.Equals(childNode.Name, EntryName, StringComparison.InvariantCultureIgnoreCase))
              continue;
            // Masks that are blank after trimming are dropped.
            string entryValue = childNode.InnerText.Trim();
            if (!string.IsNullOrEmpty(entryValue))
              values.Add(entryValue);
          }
          // Returning Nothing instead of an empty list lets an entry that holds only blank masks
          // count as absent. ReportParameter then leaves the documents filter alone.
          return values.Count == 0 ? Maybe<IEnumerable<string>>.Nothing : new Maybe<IEnumerable<string>>(values);
        // Any other entry kind is rejected through NotSupportedType.
        default:throw entry.NotSupportedType();
      }
    }
  }
}
