/*
 * Helpers that copy XML element text into parameter values, plus a loader for XML parameter files.
 * Each setter trims the element's inner text and stamps the value with the XML origin. Boolean and
 * filter parsing failures surface as XmlParserException.
 */
using System;
using System.Collections.Generic;
using JetBrains.dotCover.ConsoleRunner.Impl.Commands.Cover;
using JetBrains.dotCover.ConsoleRunner.Impl.Parameters;
using JetBrains.dotCover.ConsoleRunner.Parameters;
using JetBrains.Annotations;
using System.Xml;
using System.IO;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands
{
  internal static class XmlParamsParserUtil
  {
    [NotNull]
    private const string StringElementName = "string";

    public static void SetStringValue(
      [NotNull] this IParameterValue<string> parameterValue,
      [NotNull] XmlNode node)
    {
      if (parameterValue == null) throw new ArgumentNullException("parameterValue");
      if (node == null) throw new ArgumentNullException("node");

      parameterValue.SetValue(node.InnerText.Trim(), ValueOrigins.Xml);
    }

    public static void AddMultipleStringValues(
      [NotNull] this IList<IParameterValue<string>> parameterValues,
      [NotNull] XmlNode node)
    {
      if (parameterValues == null) throw new ArgumentNullException("parameterValues");
      if (node == null) throw new ArgumentNullException("node");
      // Two forms are accepted. An element holding only text adds one value, so <F>a</F> gives a.
      // Otherwise each direct child named string adds one value, so
      // <F><string>a</string><string>b</string></F> gives a and b, and other children are ignored.
      // An empty element adds nothing.
      if (node.ChildNodes.Count == 1 && node.ChildNodes[0].NodeType == XmlNodeType.Text)
        parameterValues.Add(new ParameterValue<string>(node.InnerText.Trim(), ValueOrigins.Xml));
      else
        foreach (XmlNode stringNode in node.ChildNodes)
          if (stringNode.Name == StringElementName)
            parameterValues.Add(new ParameterValue<string>(stringNode.InnerText.Trim(), ValueOrigins.Xml));
    }

    public static void SetBoolValue(
      [NotNull] this IParameterValue<bool> parameterValue,
      [NotNull] XmlNode node)
    {
      if (parameterValue == null) throw new ArgumentNullException("parameterValue");
      if (node == null) throw new ArgumentNullException("node");
      // Null or empty text leaves the current value and origin unchanged. Whitespace-only text is
      // not skipped here; it becomes empty after trimming and fails conversion.
      if (string.IsNullOrEmpty(node.InnerText)) return;
      try
      {
        // Only true or false, in any letter case, convert; text such as 1 or yes throws, and the
        // new exception carries the original message text.
        var value = Convert.ToBoolean(node.InnerText.Trim().ToLower());
        parameterValue.SetValue(value, ValueOrigins.Xml);
      }
      catch (Exception e)
      {
        throw new XmlParserException("Failed to parse boolean. " + e.Message);
      }
    }

    public static void SetCoverageFiltersValue(
      [NotNull] this IParameterValue<CoverageFilters> parameterValue,
      [NotNull] XmlNode node)
    {
      if (parameterValue == null) throw new ArgumentNullException("parameterValue");
      if (node == null) throw new ArgumentNullException("node");

      try
      {
        // Every error from the filter parser, whatever its type, is turned into an
        // XmlParserException.
        parameterValue.SetValue(CoverageFiltersXmlParser.Parse(node), ValueOrigins.Xml);
      }
      catch (Exception e)
      {
        throw new XmlParserException("Failed to parse coverage filters. " + e.Message);
      }
    }

    public static XmlNode LoadXml(string fileName)
    {
      using (var reader = new StreamReader(fileName))
      {
        var xmlString = reader.ReadToEnd();
        // Every ampersand is escaped before parsing, so bare ampersands in paths load, but
        // existing entity references such as &lt; become literal text.
        xmlString = xmlString.Replace("&", "&amp;");
        var document = new XmlDocument();
        // Turns off resolution of external resources such as DTDs while loading.
        document.XmlResolver = null;
        document.LoadXml(xmlString);
        // Returns the root element, whose direct children the parsers walk.
        return document.DocumentElement;
      }
    }

    public class XmlParserException : ApplicationException
    {
      public XmlParserException(string message) : base(message)
      {
      }
    }
  }
}
