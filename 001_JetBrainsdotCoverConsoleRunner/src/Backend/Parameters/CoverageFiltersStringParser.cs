/*
 * Converts coverage filters between CoverageFilters and a text form in which components are
 * separated by ';' and each filter starts with "+:" (include) or "-:" (exclude). A filter is
 * either a bare module mask, as in "+:MyAssembly", or a run of key=value components such as
 * "-:module=A;class=B;function=C". In that run, only the first component carries the prefix.
 * Serialize writes the short form whenever the class and function masks are both "*". Parse
 * accepts both forms and leaves any unset mask at "*".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal static class CoverageFiltersStringParser
  {
    private const char IncludePrefix = '+';
    private const char ExcludePrefix = '-';
    private const char PrefixSeparator = ':';
    private const char MasksSeparator = ';';
    private const char ValueSeparator = '=';
    private const string IncludeAllMask = "*";

    /// <summary>
    /// Accepted key names for each mask. Parse lower-cases the key before matching, so "Class=" and
    /// "TYPE=" both set the class mask.
    /// </summary>
    private static readonly IEnumerable<string> ourModuleMaskNames = new[] {"module", "assembly"};
    private static readonly IEnumerable<string> ourClassMaskNames = new[] {"class", "type"};
    private static readonly IEnumerable<string> ourFunctionMaskNames = new[] {"function", "method", "member", "procedure"};

    public static string Serialize([NotNull] CoverageFilters filters)
    {
      if (filters == null)
        throw new ArgumentNullException("filters");

      var builder = new StringBuilder();
      SerializeFilterSet(filters.IncludeFilters, IncludePrefix, builder);
      SerializeFilterSet(filters.ExcludeFilters, ExcludePrefix, builder);

      return builder.ToString();
    }

    /// <summary>
    /// Appends each non-null entry to the shared builder and puts ';' before it only when something
    /// is already written, so the include and exclude sets join without a leading separator.
    /// Example: include {A,*,*} followed by exclude {B,Foo,*} gives
    /// "+:A;-:module=B;class=Foo;function=*".
    /// </summary>
    private static void SerializeFilterSet(IEnumerable<CoverageFilterEntry> filterEntries, char prefix, StringBuilder builder)
    {
      if (filterEntries == null)
        return;

      const string DefaultModuleMaskName = "module";
      const string DefaultClassMaskName = "class";
      const string DefaultFunctionMaskName = "function";

      foreach (var entry in filterEntries)
      {
        if (entry == null)
          continue;

        // Null masks are written as empty values.
        var moduleMask = entry.ModuleMask ?? string.Empty;
        var classMask = entry.ClassMask ?? string.Empty;
        var methodMask = entry.FunctionMask ?? string.Empty;

        if (builder.Length > 0)
          builder.Append(MasksSeparator);

        builder
          .Append(prefix)
          .Append(PrefixSeparator);

        // Short form: only the module mask follows the prefix.
        if (classMask == IncludeAllMask && entry.FunctionMask == IncludeAllMask)
        {
          builder.Append(moduleMask);
          continue;
        }

        builder
          .Append(DefaultModuleMaskName)
          .Append(ValueSeparator)
          .Append(moduleMask)
          .Append(MasksSeparator);

        builder
          .Append(DefaultClassMaskName)
          .Append(ValueSeparator)
          .Append(classMask)
          .Append(MasksSeparator);

        builder
          .Append(DefaultFunctionMaskName)
          .Append(ValueSeparator)
          .Append(methodMask);
      }
    }

    public static CoverageFilters Parse([NotNull] string source)
    {
      if (source == null)
        throw new ArgumentNullException("source");

      // An empty string yields a result whose two arrays are null, not empty.
      if (source == string.Empty)
        return new CoverageFilters();

      // Some wrapper scripts adds ';' char to the end of filters 
      // string that causes problem: it breaks filters correctly filters creation
      // in this case ';' char just should be ignored as `filters`-line terminator
      if (source.EndsWith(MasksSeparator.ToString()))
        source = source.Substring(0, source.Length - 1);

      // Collects entries by kind, keyed true for include and false for exclude.
      var result = new Dictionary<bool, IList<CoverageFilterEntry>>
      {
        {true, new List<CoverageFilterEntry>()},
        {false, new List<CoverageFilterEntry>()}
      };

      // lastEntry is the key=value entry still being filled, and isIncludeEntry remembers its
      // kind. The entry is flushed into its list when the next prefixed component starts or when
      // the input ends.
      CoverageFilterEntry lastEntry = null;
      var isIncludeEntry = false;

      // Example: "+:module=A;class=B;-:C" opens an include entry with module A and fills class B
      // from the unprefixed component. "-:C" then flushes that entry and adds an exclude entry
      // with module C and "*" for the other masks.
      foreach (var component in source.Split(MasksSeparator))
      {
        if (string.IsNullOrEmpty(component))
          throw new FormatException("Filter component is empty");
        // The length check comes before the prefix test, so a component such as "+:" or "a=" fails
        // here.
        if (component.Length < 3)
          throw new FormatException("Filter component is too small \"" + component + "\"");

        string data;
        if (ComponentHasValidPrefix(component))
        {
          if (lastEntry != null)
          {
            result[isIncludeEntry].Add(lastEntry);
            lastEntry = null;
          }

          isIncludeEntry = component[0] == IncludePrefix;
          data = component.Substring(2);

          // Without '=', the remainder is a bare module mask and is stored at once. lastEntry
          // stays null, so an unprefixed component right after it is rejected.
          if (!StringEx.Contains(data, ValueSeparator))
          {
            result[isIncludeEntry].Add(new CoverageFilterEntry
            {
              ModuleMask = data,
              ClassMask = IncludeAllMask,
              FunctionMask = IncludeAllMask
            });
            continue;
          }
          
          lastEntry = new CoverageFilterEntry();
        }
        else if (lastEntry != null)
        {
          data = component;
        }
        else
        {
          // An unprefixed component is valid only while a key=value entry is open; for example, it
          // fails as the first component.
          throw new FormatException("Filter component '" + component + "' has wrong prefix");
        }

        var pair = data.Split(ValueSeparator);

        // Exactly one '=' is required, so "class=A=B" fails, while an empty value such as "class="
        // is accepted.
        if (pair.Length < 2)
          throw new FormatException(string.Format("Filter component '{0}' doesn't contain value separator '{1}'", component, ValueSeparator));

        if (pair.Length > 2)
          throw new FormatException(string.Format("Filter component '{0}' should contain only one value separator '{1}'", component, ValueSeparator));

        var parameter = pair[0].ToLower();
        var mask = pair[1];

        // A repeated key overwrites the earlier mask of the same entry.
        if (ourModuleMaskNames.Any(name => name == parameter))
          lastEntry.ModuleMask = mask;
        else if (ourClassMaskNames.Any(name => name == parameter))
          lastEntry.ClassMask = mask;
        else if (ourFunctionMaskNames.Any(name => name == parameter))
          lastEntry.FunctionMask = mask;
        else
          throw new FormatException("Unknown parameter '" + parameter + "' in filter component '" + component + "'");
      }

      if (lastEntry != null)
        result[isIncludeEntry].Add(lastEntry);

      return new CoverageFilters
             {
               IncludeFilters = result[true].ToArray(),
               ExcludeFilters = result[false].ToArray()
             };
    }

    /// <summary>
    /// Returns true only for "+:" or "-:" at the start; anything shorter than two characters is
    /// rejected.
    /// </summary>
    private static bool ComponentHasValidPrefix(string component)
    {
      if (component.Length < 2)
        return false;
      if (component[0] != IncludePrefix && component[0] != ExcludePrefix)
        return false;
      return component[1] == PrefixSeparator;
    }
  }
}
