/*
 * Turns an XML node holding AttributeFilterEntry children into an AttributeFilters object. Parse
 * picks those children by exact name and hands each one to ParseEntry. It then drops every null
 * result, so an entry that is empty or ignored disappears without failing the whole list.
 */
using System;
using System.Linq;
using System.Xml;
using JetBrains.Annotations;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal static class AttributeFiltersXmlParser
  {
    [NotNull] private const string AttributeFilterElementName = "AttributeFilterEntry";
    [NotNull] private const string AttributeClassMaskElementName = "ClassMask";
    [NotNull] private const string AttributeModuleMaskElementName = "ModuleMask";

    [NotNull]
    public static AttributeFilters Parse([NotNull] XmlNode node)
    {
      return new AttributeFilters {Filters = node.ChildNodes
        .Cast<XmlNode>()
        .Where(child => child.Name == AttributeFilterElementName)
        .Select(ParseEntry)
        .Where(entry => entry != null)
        .ToArray()};
    }

    [CanBeNull]
    private static AttributeFilterEntry ParseEntry(XmlNode node)
    {
      var result = new AttributeFilterEntry();
      // An entry element with no children yields null, and Parse filters it out.
      if (node.ChildNodes.Count == 0)
        return null;

      var moduleMask = "*";
      foreach (XmlNode maskNode in node.ChildNodes)
      {
        var mask = maskNode.InnerText.Trim();
        if (StringUtil.IsEmpty(mask))
          continue;

        // A child with any other name counts as the class mask only when it is the entry's sole
        // child. For example, the single text node of
        // <AttributeFilterEntry>MyAttr</AttributeFilterEntry> sets ClassMask to "MyAttr".
        if (maskNode.Name == AttributeClassMaskElementName)
          result.ClassMask = mask;
        else if (maskNode.Name == AttributeModuleMaskElementName)
          moduleMask = mask;
        else if (node.ChildNodes.Count == 1)
          result.ClassMask = mask;
      }

      // A module mask with any character other than '*' is only logged and is never stored. If the
      // class mask is then all stars, the whole entry is dropped.
      if (moduleMask.Any(c => c != '*'))
      {
        Logger.GetLogger(typeof(AttributeFiltersXmlParser))
          .Info("Attribute filter's 'module' parameter is obsolete and will be ignored ({0})", moduleMask);

        if (result.ClassMask.All(c => c == '*'))
          return null;
      }

      return result;
    }
  }
}
