using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using JetBrains.dotCover.Workspace.Contract.Filtering;

namespace JetBrains.dotCover.Snapshot
{
  /// <summary>
  /// Decides which methods enter a snapshot. A method enters when an enabled include filter matches
  /// it (no include filter: all do), no enabled exclude filter does, and no enabled attribute filter
  /// matches an attribute on it, its property or event, or a type that holds it. Masks match
  /// ignoring case, with '*' for any run of characters.
  /// </summary>
  public sealed class SnapshotFilter : IDisposable
  {
    private readonly List<CoverageFilter> myIncludes;
    private readonly List<CoverageFilter> myExcludes;
    private readonly List<Regex> myAttributeMasks;
    private readonly Dictionary<string, AssemblyMetadata> myMetadata = new Dictionary<string, AssemblyMetadata>();

    public SnapshotFilter(CoverageFilterSet coverageFilters, AttributeFilterSet attributeFilters)
    {
      myIncludes = coverageFilters.IncludeFilters.Where(f => f.IsEnabled).ToList();
      myExcludes = coverageFilters.ExcludeFilters.Where(f => f.IsEnabled).ToList();
      myAttributeMasks = attributeFilters.ExcludeFilters.Where(f => f.IsEnabled).Select(f => MaskRegex(f.ClassMask)).ToList();
    }

    /// <summary>The exclude filters on whole assemblies, as lines of Mono's coverage filter file.</summary>
    public IEnumerable<string> GetMonoExcludeLines() =>
      myExcludes
        .Where(f => IsAll(f.NamespaceMask) && IsAll(f.ClassMask) && IsAll(f.FunctionMask) && IsPrefixMask(f.ModuleMask))
        .Select(f => "-[" + (f.ModuleMask.EndsWith("*") ? f.ModuleMask.TrimEnd('*') : f.ModuleMask + "]"));

    /// <param name="methodName">The name with its signature, as in "Main (string[])".</param>
    public bool Includes(string module, string moduleFile, string type, string methodName, int token)
    {
      var name = methodName.Split(' ')[0];
      if (myIncludes.Count > 0 && !myIncludes.Any(f => Matches(f, module, type, name)))
        return false;
      if (myExcludes.Any(f => Matches(f, module, type, name)))
        return false;
      if (myAttributeMasks.Count == 0)
        return true;
      var metadata = GetMetadata(moduleFile);
      return metadata == null || !metadata.HasAttribute(token, attribute => myAttributeMasks.Any(m => m.IsMatch(attribute)));
    }

    /// <summary>The assembly's metadata, read once and kept until the filter is disposed; null if unreadable.</summary>
    public AssemblyMetadata GetMetadata(string file)
    {
      if (string.IsNullOrEmpty(file))
        return null;
      if (!myMetadata.TryGetValue(file, out var metadata))
        myMetadata[file] = metadata = AssemblyMetadata.TryOpen(file);
      return metadata;
    }

    public void Dispose()
    {
      foreach (var metadata in myMetadata.Values)
        metadata?.Dispose();
    }

    private static bool Matches(CoverageFilter filter, string module, string type, string method)
    {
      var dot = type.LastIndexOf('.');
      return IsMatch(filter.ModuleMask, module) && IsMatch(filter.ClassMask, type) && IsMatch(filter.FunctionMask, method) &&
             IsMatch(filter.NamespaceMask, dot < 0 ? "" : type.Substring(0, dot));
    }

    private static bool IsAll(string mask) => string.IsNullOrEmpty(mask) || mask == "*";

    /// <summary>A name, or a name's beginning followed by '*'.</summary>
    private static bool IsPrefixMask(string mask) =>
      mask.Length > 1 && mask.IndexOf('?') < 0 && mask.IndexOf('*') is var star && (star < 0 || star == mask.Length - 1);

    private static bool IsMatch(string mask, string value) => IsAll(mask) || MaskRegex(mask).IsMatch(value);

    internal static Regex MaskRegex(string mask) => ourRegexes.GetOrAdd(mask, m =>
      new Regex("^" + Regex.Escape(m).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase));

    private static readonly ConcurrentDictionary<string, Regex> ourRegexes = new ConcurrentDictionary<string, Regex>();
  }
}
