/*
 * Converts coverage filters between a compact text form and objects, and reads them from XML. The
 * text is a ';'-separated list of components. A component starting with "+:" or "-:" opens an
 * include or exclude entry. That entry is either short ("+:Mask", a module mask with class and
 * function "*") or long ("-:module=A;class=B;function=C", where the unprefixed components after
 * the first add to the same entry). Serialize writes the short form whenever the class and
 * function masks are both "*", and the long form otherwise. The XML parser walks IncludeFilters
 * and ExcludeFilters elements holding FilterEntry children.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using JetBrains.Annotations;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Cover
{
  internal static class CoverageFiltersStringParser
  {
    private const char IncludePrefix = '+';
    private const char ExcludePrefix = '-';
    private const char PrefixSeparator = ':';
    private const char MasksSeparator = ';';
    private const char ValueSeparator = '=';

    private const string IncludeAllMask = "*";

    private const string DefaultModuleMaskName = "module";
    private const string DefaultClassMaskName = "class";
    private const string DefaultFunctionMaskName = "function";

    /// <summary>
    /// Key aliases. Parse lowercases the key before comparing, and Serialize always writes the
    /// first name of each list.
    /// </summary>
    private static readonly IEnumerable<string> ModuleMaskNames = new [] {DefaultModuleMaskName, "assembly"};
    private static readonly IEnumerable<string> ClassMaskNames = new [] {DefaultClassMaskName, "type"};
    private static readonly IEnumerable<string> FunctionMaskNames = new [] {DefaultFunctionMaskName, "method", "member", "procedure"};

    public static string Serialize([NotNull]CoverageFilters filters)
    {
      if (filters == null) throw new System.ArgumentNullException("filters");

      var builder = new StringBuilder();

      SerializeFilterSet(filters.IncludeFilters, IncludePrefix, builder);
      SerializeFilterSet(filters.ExcludeFilters, ExcludePrefix, builder);

      return builder.ToString();
    }

    private static void SerializeFilterSet(IEnumerable<FilterEntry> filterEntries, char prefix, StringBuilder builder)
    {
      if (filterEntries == null)
        return;

      foreach (var entry in filterEntries)
      {
        if (entry == null)
          continue;

        var module = entry.ModuleMask ?? string.Empty;
        var type = entry.ClassMask ?? string.Empty;
        var function = entry.FunctionMask ?? string.Empty;

        // The separator goes before every entry but the first across both calls, so includes and
        // excludes share one flat list.
        if (builder.Length > 0)
          builder.Append(MasksSeparator);

        builder.Append(prefix).Append(PrefixSeparator);

        // Example: {A,*,*} becomes "+:A", while {B,C,*} becomes "-:module=B;class=C;function=*".
        // Null masks are written as empty values.
        if ((type == IncludeAllMask) && (entry.FunctionMask == IncludeAllMask))
          builder.Append(module);
        else
        {
          builder.Append(DefaultModuleMaskName).Append(ValueSeparator).Append(module).Append(MasksSeparator);
          builder.Append(DefaultClassMaskName).Append(ValueSeparator).Append(type).Append(MasksSeparator);
          builder.Append(DefaultFunctionMaskName).Append(ValueSeparator).Append(function);
        }
      }
    }

    public static CoverageFilters Parse([NotNull]string source)
    {
      if (source == null)
        throw new System.ArgumentNullException("source");

      // One trailing ';' is dropped, so "+:A;" parses like "+:A". With "+:A;;", an empty component
      // is still left, and it throws.
      if (source.EndsWith(MasksSeparator.ToString()))
        source = source.Substring(0, source.Length - 1);

      // Entries are grouped by include flag: true for '+', false for '-'.
      var filterSets = new Dictionary<bool, IList<FilterEntry>>();
      filterSets[false] = new List<FilterEntry>();
      filterSets[true] = new List<FilterEntry>();

      // filterEntry is the open long-form entry still taking unprefixed key=value components.
      // include is the sign of the latest prefixed component.
      FilterEntry filterEntry = null;
      var include = false;
      foreach (var component in source.Split(MasksSeparator))
      {
        // This also catches an empty source, which splits into one empty component.
        if (string.IsNullOrEmpty(component))
          throw new ParsingException("Duplicate separator char \"{0}\"", MasksSeparator);

        // A valid component needs at least three characters, as in "+:X" or "k=v".
        if (component.Length < 3)
          throw new ParsingException("Filter component is too small \"{0}\"", component);

        string value;
        if (ComponentHasValidPrefix(component))
        {
          // A new prefix closes the open long-form entry. It must be filed under the previous sign
          // before include is overwritten.
          if (filterEntry != null)
          {
            filterSets[include].Add(filterEntry);
            filterEntry = null;
          }

          include = (component[0] == IncludePrefix);

          value = component.Substring(2);
          // With no '=' after the prefix, the entry is short form: the rest is the module mask,
          // and the entry is filed at once and never left open.
          if (!value.Contains(ValueSeparator))
          {
            var newEntry = new FilterEntry
              {
                ModuleMask = value,
                ClassMask = IncludeAllMask,
                FunctionMask = IncludeAllMask
              };
            filterSets[include].Add(newEntry);
            continue;
          }

          filterEntry = new FilterEntry();
        }
        else
        {
          // A bare key=value component is valid only while a long-form entry is open; at the start
          // or after a short-form entry it throws.
          if (filterEntry == null)
            throw new ParsingException("Filter component \"{0}\" has wrong prefix", component);

          value = component;
        }

        // Example: "+:class=Foo*" gives "class" and "Foo*"; "a=b=c" gives three parts and throws.
        var valueParts = value.Split(ValueSeparator);

        if (valueParts.Length < 2)
          throw new ParsingException(
            "Filter component \"{0}\" doesn't contain value separator \"{1}\"", component, ValueSeparator);
        if (valueParts.Length > 2)
          throw new ParsingException("Filter component \"{0}\" should contain only one value separator \"{1}\"",
            component, ValueSeparator);

        // Only the key is lowercased; mask values keep their case. A repeated key overwrites its
        // earlier value, and a key never given leaves that mask unset.
        var parameter = valueParts[0].ToLower();
        var parameterValue = valueParts[1];

        if (ModuleMaskNames.Any(name => name == parameter))
          filterEntry.ModuleMask = parameterValue;
        else if (ClassMaskNames.Any(name => name == parameter))
          filterEntry.ClassMask = parameterValue;
        else if (FunctionMaskNames.Any(name => name == parameter))
          filterEntry.FunctionMask = parameterValue;
        else
          throw new ParsingException("Unknown parameter \"{0}\" in filter component \"{1}\"", parameter, component);
      }

      // The last long-form entry is filed here, since no later prefix closed it.
      if (filterEntry != null)
        filterSets[include].Add(filterEntry);

      // Example: "+:System*;-:module=App;class=Foo*" gives include {System*,*,*} and exclude
      // {App,Foo*,function unset}.
      return new CoverageFilters
        {
          IncludeFilters = filterSets[true].ToArray(),
          ExcludeFilters = filterSets[false].ToArray(),
        };
    }

    private static bool ComponentHasValidPrefix(string component)
    {
      if (component.Length < 2) return false;
      if ((component[0] != IncludePrefix) && (component[0] != ExcludePrefix)) return false;
      return component[1] == PrefixSeparator;
    }

    public class ParsingException : System.ApplicationException
    {
      public ParsingException(string messageFormat, params object[] args)
        : base(string.Format(messageFormat, args))
      {
      }
    }
  }

  /// <summary>
  /// Element names match exactly; unknown elements are skipped, and a missing IncludeFilters or
  /// ExcludeFilters leaves that array null.
  /// </summary>
  internal static class CoverageFiltersXmlParser
  {
    private const string ExcludeFiltersElementName = "ExcludeFilters";
    private const string IncludeFiltersElementName = "IncludeFilters";
    private const string FilterEntryElementName = "FilterEntry";
    private const string ModuleMaskElementName = "ModuleMask";
    private const string ClassMaskElementName = "ClassMask";
    private const string FunctionMaskElementName = "FunctionMask";

    public static CoverageFilters Parse(XmlNode parent)
    {
      var filters = new CoverageFilters();
      foreach (XmlNode child in parent.ChildNodes)
      {
        // If a set element appears twice, the later one replaces the earlier.
        if (child.Name == IncludeFiltersElementName)
          filters.IncludeFilters = ParseFilters(child);
        else if (child.Name == ExcludeFiltersElementName)
          filters.ExcludeFilters = ParseFilters(child);
      }
      return filters;
    }

    private static FilterEntry[] ParseFilters(XmlNode parent)
    {
      // Only FilterEntry children count, kept in document order.
      return parent.ChildNodes.Cast<XmlNode>()
                   .Where(node => node.Name == FilterEntryElementName)
                   .Select(node => ParseFilterEntry(node))
                   .ToArray();
    }

    private static FilterEntry ParseFilterEntry(XmlNode parent)
    {
      var filter = new FilterEntry();
      foreach (XmlNode node in parent.ChildNodes)
      {
        // Each mask takes the element's inner text. A missing mask element leaves that mask unset,
        // and a repeated one keeps the last.
        if (node.Name == ModuleMaskElementName)
          filter.ModuleMask = node.InnerText;
        else if (node.Name == ClassMaskElementName)
          filter.ClassMask = node.InnerText;
        else if (node.Name == FunctionMaskElementName)
          filter.FunctionMask = node.InnerText;
      }
      return filter;
    }
  }
}
