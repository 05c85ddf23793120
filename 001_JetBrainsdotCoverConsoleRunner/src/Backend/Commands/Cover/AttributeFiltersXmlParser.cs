/*
 * Reads attribute filters from XML: each AttributeFilterEntry child of the given node becomes one
 * entry through ParseEntry, and entries it rejects are skipped. The class mask comes from a
 * ClassMask child or, when the entry has only one child, from that child's text. A ModuleMask is
 * only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JetBrains.Annotations;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal static class AttributeFiltersXmlParser
  {
    private const String AttributeFilterElementName = "AttributeFilterEntry";
    private const String AttributeClassMaskElementName = "ClassMask";
    private const String AttributeModuleMaskElementName = "ModuleMask";

    public static AttributeFilters Parse(XmlNode node)
    {
      List<AttributeFilterEntry> filterList = new List<AttributeFilterEntry>();
      foreach (XmlNode childNode in node.ChildNodes)
      {
        // Children with other names, including text and comment nodes, are ignored.
        if (childNode.Name != AttributeFilterElementName)
          continue;

        AttributeFilterEntry filterEntry = ParseEntry(childNode);
        if (filterEntry != null)
        {
          filterList.Add(filterEntry);
        }
      }

      return new AttributeFilters {Filters = filterList.ToArray()};
    }

    [CanBeNull]
    private static AttributeFilterEntry ParseEntry(XmlNode node)
    {
      AttributeFilterEntry entry = new AttributeFilterEntry();
      if (node.ChildNodes.Count == 0)
      {
        return null;
      }

      String moduleMask = "*";

      foreach (XmlNode child in node.ChildNodes)
      {
        // Text is trimmed and blank children are skipped, so a whitespace-only ClassMask keeps the
        // default "*"; later children overwrite earlier ones.
        String text = child.InnerText.Trim();
        if (StringUtil.IsEmpty(text))
          continue;

        // An unrecognized child counts as the class mask only when it is the entry's sole child,
        // as with bare text in <AttributeFilterEntry>Foo</AttributeFilterEntry>, whose one child
        // is a text node.
        if (child.Name == AttributeClassMaskElementName)
        {
          entry.ClassMask = text;
        }
        else if (child.Name == AttributeModuleMaskElementName)
        {
          moduleMask = text;
        }
        else if (node.ChildNodes.Count == 1)
        {
          // default node type - without tag specified
          entry.ClassMask = text;
        }
      }

      if (moduleMask.Any(c => c != '*'))
      {
        Logger.GetLogger(typeof(AttributeFiltersXmlParser)).Info(
          "Attribute filter's 'module' parameter is obsolete and will be ignored ({0})", moduleMask);
        // As in the string parser, a module-only entry leaves nothing to match and is dropped.
        if (entry.ClassMask.All(c => c == '*'))
        {
          return null;
        }
      }

      return entry;
    }
  }
}
