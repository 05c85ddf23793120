using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace JetBrains.dotCover.Workspace.Contract.Filtering
{
  /// <summary>
  /// Which code enters a snapshot: masks for assembly, namespace-qualified class and method, with
  /// '*' matching any run of characters. A disabled filter is kept but not applied.
  /// </summary>
  [DataContract]
  public class CoverageFilter
  {
    public CoverageFilter()
      : this("*", "*", "*", "*", true)
    {
    }

    public CoverageFilter(string moduleMask)
      : this(moduleMask, "*", "*", "*", true)
    {
    }

    public CoverageFilter(string moduleMask, string namespaceMask, string classMask, string functionMask, bool isEnabled)
    {
      ModuleMask = moduleMask;
      NamespaceMask = namespaceMask;
      ClassMask = classMask;
      FunctionMask = functionMask;
      IsEnabled = isEnabled;
    }

    [DataMember] public string ModuleMask { get; set; }
    [DataMember] public string NamespaceMask { get; set; }
    [DataMember] public string ClassMask { get; set; }
    [DataMember] public string FunctionMask { get; set; }
    [DataMember] public bool IsEnabled { get; set; }
  }

  [DataContract] // passed to the remote server's launch controllers
  public class CoverageFilterSet
  {
    public CoverageFilterSet(IEnumerable<CoverageFilter> includeFilters, IEnumerable<CoverageFilter> excludeFilters,
      IEnumerable<string> processMasks = null)
    {
      IncludeFilters = includeFilters?.ToList() ?? new List<CoverageFilter>();
      ExcludeFilters = excludeFilters?.ToList() ?? new List<CoverageFilter>();
    }

    [DataMember] public IList<CoverageFilter> IncludeFilters { get; private set; }
    [DataMember] public IList<CoverageFilter> ExcludeFilters { get; private set; }
  }

  /// <summary>Code marked with an attribute whose full name matches the mask is left out.</summary>
  [DataContract]
  public class AttributeFilter
  {
    public AttributeFilter(string classMask, bool isEnabled)
    {
      ClassMask = classMask;
      IsEnabled = isEnabled;
    }

    [DataMember] public string ClassMask { get; private set; }
    [DataMember] public bool IsEnabled { get; private set; }
  }

  [DataContract]
  public class AttributeFilterSet
  {
    public AttributeFilterSet(IEnumerable<AttributeFilter> excludeFilters)
    {
      ExcludeFilters = excludeFilters?.ToList() ?? new List<AttributeFilter>();
    }

    [DataMember] public IList<AttributeFilter> ExcludeFilters { get; private set; }
  }

  /// <summary>Process name masks: which processes of a session are profiled.</summary>
  public class ProcessFilterSet
  {
    public ProcessFilterSet(IEnumerable<string> includeFilters, IEnumerable<string> excludeFilters)
    {
      IncludeFilters = includeFilters?.ToList() ?? new List<string>();
      ExcludeFilters = excludeFilters?.ToList() ?? new List<string>();
    }

    public IList<string> IncludeFilters { get; }
    public IList<string> ExcludeFilters { get; }
  }
}

namespace JetBrains.dotCover.Workspace.Contract.Filtering
{
  public static class FilterSetsEx
  {
    /// <summary>The filters in the form the snapshot engine applies them; a missing set applies none.</summary>
    public static CoverageFilterSet ToProfilerFilters(this CoverageFilterSet filters) =>
      filters ?? new CoverageFilterSet(null, null);

    public static AttributeFilterSet ToProfilerFilters(this AttributeFilterSet filters) =>
      filters ?? new AttributeFilterSet(null);
  }
}
