/*
 * Converts coverage filters between CoverageFilters and their string form. A string is a
 * ';'-separated list of components. A component starting with "+:" or "-:" opens an include or
 * exclude filter: either a bare module mask, or a key=value pair that begins a full entry.
 * Unprefixed key=value components after it fill in that same entry. Keys are matched
 * case-insensitively against the alias lists, and Serialize writes default key names that Parse
 * accepts again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.Annotations;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal static class CoverageFiltersStringParser
  {
    private const Char IncludePrefix = '+';
    private const Char ExcludePrefix = '-';
    private const Char PrefixSeparator = ':';
    private const Char MasksSeparator = ';';
    private const Char ValueSeparator = '=';

    private const String IncludeAllMask = @"*";

    /// <summary>
    /// Key aliases accepted for each mask; the Default*Name constants used by Serialize are members
    /// of these lists.
    /// </summary>
    private static readonly IEnumerable<String> ourModuleMaskNames =
      new[] {@"module", @"assembly"};

    private static readonly IEnumerable<String> ourClassMaskNames =
      new[] {@"class", @"type"};

    private static readonly IEnumerable<String> ourFunctionMaskNames =
      new[] {@"function", @"method", @"member", @"procedure"};

    private const String DefaultModuleMaskName = @"module";
    private const String DefaultClassMaskName = @"class";
    private const String DefaultFunctionMaskName = @"function";

    [NotNull]
    public static String Serialize([NotNull] CoverageFilters filters)
    {
      if (filters == null)
        throw new ArgumentNullException(nameof(filters));

      StringBuilder result = new StringBuilder();
      SerializeFilterSet(filters.IncludeFilters, IncludePrefix, result);
      SerializeFilterSet(filters.ExcludeFilters, ExcludePrefix, result);

      return result.ToString();
    }

    private static void SerializeFilterSet(IEnumerable<CoverageFilterEntry> filterEntries, Char prefix, StringBuilder builder)
    {
      if (filterEntries == null)
        return;

      foreach (CoverageFilterEntry entry in filterEntries)
      {
        if (entry == null)
          continue;

        // ReSharper disable ConditionIsAlwaysTrueOrFalse
        // ReSharper disable HeuristicUnreachableCode
        String module = entry.ModuleMask ?? string.Empty;
        String klass = entry.ClassMask ?? string.Empty;
        String function = entry.FunctionMask ?? string.Empty;
        // ReSharper restore HeuristicUnreachableCode
        // ReSharper restore ConditionIsAlwaysTrueOrFalse

        if (builder.Length > 0)
        {
          // A separator comes before every entry but the first, across both sets, so include {M}
          // then exclude {N} gives "+:M;-:N".
          builder.Append(MasksSeparator);
        }

        builder.Append(prefix).Append(PrefixSeparator);

        // An entry whose class and function masks are both "*" is written in the short form, e.g.
        // "+:M"; otherwise as "+:module=M;class=C;function=*".
        if ((klass == IncludeAllMask) && (entry.FunctionMask == IncludeAllMask))
        {
          builder.Append(module);

          continue;
        }

        builder.Append(DefaultModuleMaskName).Append(ValueSeparator).Append(module).Append(MasksSeparator);
        builder.Append(DefaultClassMaskName).Append(ValueSeparator).Append(klass).Append(MasksSeparator);
        builder.Append(DefaultFunctionMaskName).Append(ValueSeparator).Append(function);
      }
    }

    [NotNull]
    public static CoverageFilters Parse([NotNull] String source)
    {
      if (source == null)
        throw new ArgumentNullException(nameof(source));

      // An empty string yields CoverageFilters with both arrays null, not empty.
      if (source == String.Empty)
        return new CoverageFilters();

      // Only one trailing ';' is removed; "+:A;;" still ends in an empty component and is
      // rejected.
      if (source.EndsWith(MasksSeparator.ToString()))
        source = source.Substring(0, source.Length - 1);

      // Finished entries are collected here, under true for include and false for exclude.
      var currentFilterEntries = new Dictionary<Boolean, IList<CoverageFilterEntry>>
      {
        // Include filter
        [true] = new List<CoverageFilterEntry>(),

        // Exclude filter
        [false] = new List<CoverageFilterEntry>()
      };

      // entry is the full filter being assembled across components; isInclude belongs to it and to
      // the last prefixed component.
      CoverageFilterEntry entry = null;
      bool isInclude = false; // true - include, false - exclude 

      foreach (String component in source.Split(MasksSeparator))
      {
        // Empty components assert filter's inconsistency
        if (String.IsNullOrEmpty(component))
        {
          throw new ParsingException("Filter component is empty");
        }

        // Component's length can't be less than 3
        if (component.Length < 3)
        {
          throw new ParsingException(@"Filter component is too small ""{0}""", component);
        }

        String mask;

        if (ComponentHasValidPrefix(component))
        {
          // The pending entry is flushed before isInclude is overwritten, so it lands in the list
          // of its own prefix.
          if (entry != null)
          {
            currentFilterEntries[isInclude].Add(entry);
            entry = null;
          }

          isInclude = (component[0] == IncludePrefix);
          mask = component.Substring(2);

          // This is simple module mask - add it to filter set
          if (!mask.Contains(ValueSeparator))
          {
            // A prefixed component without '=' is complete by itself: "-:C" becomes an exclude
            // entry {C, *, *} and leaves no entry pending.
            currentFilterEntries[isInclude].Add(new CoverageFilterEntry
            {
              ModuleMask = mask,
              ClassMask = IncludeAllMask,
              FunctionMask = IncludeAllMask
            });
            continue;
          }

          // Otherwise - this is beginning of a new filter entry
          entry = new CoverageFilterEntry();
        }
        else
        {
          // An unprefixed component must continue a full entry; after a bare module mask, as in
          // "+:A;class=B", there is none, so this throws.
          if (entry == null)
          {
            throw new ParsingException("Filter component '{0}' has wrong prefix", component);
          }

          mask = component;
        }

        // For "+:module=A" the mask is "module=A", split into key "module" and value "A"; "a=b=c"
        // is rejected as ambiguous.
        String[] keyValue = mask.Split(ValueSeparator);

        // Filter component should have key and value ("module=*")
        if (keyValue.Length < 2)
        {
          throw new ParsingException(
            "Filter component '{0}' doesn't contain value separator '{1}'", component, ValueSeparator);
        }

        // Filter should have only one value separator (ambiguity)
        if (keyValue.Length > 2)
        {
          throw new ParsingException(
            "Filter component '{0}' should contain only one value separator '{1}'", component, ValueSeparator);
        }

        // Keys are lowercased so "Class=B" matches; values keep their case and may be empty, and a
        // repeated key overwrites the earlier value.
        String parameter = keyValue[0].ToLower();
        String value = keyValue[1];

        // Fill up entry component
        if (ourModuleMaskNames.Any(name => (name == parameter)))
        {
          entry.ModuleMask = value;
          continue;
        }

        if (ourClassMaskNames.Any(name => (name == parameter)))
        {
          entry.ClassMask = value;
          continue;
        }

        if (ourFunctionMaskNames.Any(name => (name == parameter)))
        {
          entry.FunctionMask = value;
          continue;
        }

        throw new ParsingException("Unknown parameter '{0}' in filter component '{1}'", parameter, component);
      }

      // Trace of "+:module=A;class=B;-:C": the first component opens an include entry with module
      // A, "class=B" sets its class, and "-:C" flushes it and adds exclude {C, *, *}, so nothing
      // is pending here.
      if (entry != null)
      {
        currentFilterEntries[isInclude].Add(entry);
      }

      return new CoverageFilters
      {
        IncludeFilters = currentFilterEntries[true].ToArray(),
        ExcludeFilters = currentFilterEntries[false].ToArray()
      };
    }

    /// <summary>
    /// True only when the component starts with '+' or '-' followed by ':'.
    /// </summary>
    private static Boolean ComponentHasValidPrefix(String component)
    {
      // At least, first two symbols should be markers and a separator
      if (component.Length >= 2)
      {
        // Component's first symbol
        if ((component[0] == IncludePrefix) || (component[0] == ExcludePrefix))
        {
          // Component's second symbol should be a prefix separator
          return (component[1] == PrefixSeparator);
        }
      }

      return false;
    }
  }
}
