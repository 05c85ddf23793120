using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using JetBrains.Application.Progress;
using JetBrains.DataFlow;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Impl;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Snapshot;
using JetBrains.dotCover.Workspace.Contract.CoverageTree;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.dotCover.Workspace.Contract.Grouping;
using JetBrains.dotCover.Workspace.Impl.CoverageTree.Model.Interface;
using JetBrains.dotCover.Workspace.Impl.HotSpots.Model.Interface;
using JetBrains.dotCover.Workspace.Impl.Reporting.Model.Interface.Html;
using JetBrains.dotCover.Workspace.Impl.Reporting.Model.Interface.Json;
using JetBrains.dotCover.Workspace.Impl.Reporting.Model.Interface.Xml;
using JetBrains.dotCover.Workspace.Impl.WorkspaceCore.Model.Interface;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.Workspace.Impl.CoverageTree.Model
{
  public enum CoverageNodeKind
  {
    Root,
    Assembly,
    Namespace,
    Type,
    Method
  }

  /// <summary>A node of the coverage tree; its statements are those of the methods below it.</summary>
  public sealed class CoverageNode
  {
    public CoverageNode(CoverageNodeKind kind, string name)
    {
      Kind = kind;
      Name = name;
    }

    public CoverageNodeKind Kind { get; }
    public string Name { get; }
    public CoverageNode Parent { get; private set; }
    public List<CoverageNode> Children { get; } = new List<CoverageNode>();

    /// <summary>A method's source file and statements; none for other nodes.</summary>
    public string File { get; set; }
    public List<SnapshotStatement> Statements { get; } = new List<SnapshotStatement>();

    public int CoveredStatements { get; private set; }
    public int TotalStatements { get; private set; }

    /// <summary>Rounded down, so that 100 means all statements ran.</summary>
    public int CoveragePercent => TotalStatements == 0 ? 0 : CoveredStatements * 100 / TotalStatements;

    /// <summary>Namespace and type names from the assembly down, joined with '.'.</summary>
    public string QualifiedName => Parent == null || Parent.Kind < CoverageNodeKind.Namespace ? Name : Parent.QualifiedName + "." + Name;

    public CoverageNode Add(CoverageNodeKind kind, string name)
    {
      var node = new CoverageNode(kind, name) { Parent = this };
      Children.Add(node);
      return node;
    }

    public IEnumerable<CoverageNode> Descendants() => Children.SelectMany(c => new[] { c }.Concat(c.Descendants()));

    /// <summary>Sums the statements up the tree and sorts each node's children by kind and name.</summary>
    internal void Complete()
    {
      Children.Sort((a, b) => a.Kind != b.Kind ? a.Kind.CompareTo(b.Kind) : string.CompareOrdinal(a.Name, b.Name));
      Children.ForEach(c => c.Complete());
      CoveredStatements = Statements.Count(s => s.Hits > 0) + Children.Sum(c => c.CoveredStatements);
      TotalStatements = Statements.Count + Children.Sum(c => c.TotalStatements);
    }
  }

  /// <summary>
  /// The snapshot opened in a snapshot container, and its coverage tree: assembly, namespace, type
  /// (nested types under their outer type) and method. The filters and the namespace grouping
  /// apply to the tree; it is rebuilt when first read after a change.
  /// </summary>
  public class CoverageTreeModel : ICoverageTreeStructureProvider, IAutoPropertiesFilterConfigurator,
    IDocumentsFilterConfigurator, INamespaceGroupingConfigurator
  {
    private const string CompilerGenerated = "System.Runtime.CompilerServices.CompilerGeneratedAttribute";

    private readonly ICoverageTreeBuildConfigurator myConfigurator;
    private readonly object myLock = new object();
    private CoverageSnapshotFile myData = new CoverageSnapshotFile();
    private bool myHideAutoProperties;
    private List<(Regex Mask, bool IsPath)> myExcludedFiles = new List<(Regex, bool)>();
    private CoverageNode myTree;

    public CoverageTreeModel(ICoverageTreeBuildConfigurator configurator)
    {
      myConfigurator = configurator;
      GroupingEnabled.Change.Advise(Lifetime.Eternal, _ => Invalidate());
    }

    public IProperty<bool> GroupingEnabled { get; } = new Property<bool>("GroupingEnabled");

    /// <summary>The tests that ran, as the snapshot lists them.</summary>
    public IReadOnlyList<string> Tests => myData.Tests;

    public void Load(CoverageSnapshotFile data)
    {
      myData = data;
      Invalidate();
    }

    public Task SetHideAutoProperties(bool hide)
    {
      myHideAutoProperties = hide;
      Invalidate();
      return Task.CompletedTask;
    }

    /// <summary>
    /// A mask with no '/' matches the file name, one with '/' the full path; '*' is any run of
    /// characters, '?' one; case is ignored.
    /// </summary>
    public Task SetFilteredDocumentMasks(IEnumerable<string> masks)
    {
      myExcludedFiles = masks.Select(m => m.Replace('\\', '/')).Select(m => (SnapshotFilter.MaskRegex(m), m.Contains("/"))).ToList();
      Invalidate();
      return Task.CompletedTask;
    }

    /// <summary>Builds the tree now unless its build is suppressed; a suppressed tree is built when read.</summary>
    public Task WhenCurrentModificationFinished() => Task.Run(() =>
    {
      if (!myConfigurator.SuppressBuild)
        GetTree();
    });

    public CoverageNode GetTree()
    {
      lock (myLock)
        return myTree ?? (myTree = Build());
    }

    /// <summary>The methods that the filters leave in, with their module and type.</summary>
    public List<(SnapshotModule Module, SnapshotType Type, SnapshotMethod Method)> GetMethods()
    {
      var result = new List<(SnapshotModule, SnapshotType, SnapshotMethod)>();
      foreach (var module in myData.Modules)
        using (var metadata = myHideAutoProperties ? AssemblyMetadata.TryOpen(module.File) : null)
          foreach (var type in module.Types)
            result.AddRange(type.Methods.Where(m => !IsExcludedFile(m.File) && !(myHideAutoProperties && IsAutoProperty(metadata, m)))
              .Select(m => (module, type, m)));
      return result;
    }

    private void Invalidate()
    {
      lock (myLock)
        myTree = null;
    }

    private bool IsExcludedFile(string file)
    {
      var path = (file ?? "").Replace('\\', '/');
      var name = path.Substring(path.LastIndexOf('/') + 1);
      return myExcludedFiles.Any(f => f.Mask.IsMatch(f.IsPath ? path : name));
    }

    /// <summary>
    /// An accessor whose body the compiler wrote: a get_/set_ method marked compiler-generated in
    /// its assembly; when the assembly can't be read, any get_/set_ method of one statement.
    /// </summary>
    private static bool IsAutoProperty(AssemblyMetadata metadata, SnapshotMethod method)
    {
      if (!method.Name.StartsWith("get_") && !method.Name.StartsWith("set_"))
        return false;
      return metadata?.HasAttribute(method.Token, a => a == CompilerGenerated) ?? method.Statements.Count == 1;
    }

    private CoverageNode Build()
    {
      var root = new CoverageNode(CoverageNodeKind.Root, "");
      var settings = myConfigurator.NodesPresentationSettings;
      foreach (var byModule in GetMethods().GroupBy(m => m.Module))
      {
        var assembly = root.Add(CoverageNodeKind.Assembly, byModule.Key.Name);
        var typeNames = new HashSet<string>(byModule.Key.Types.Select(t => t.Name));
        var nodes = new Dictionary<string, CoverageNode>();
        CoverageNode NamespaceNode(string name)
        {
          if (name.Length == 0)
            return assembly;
          if (nodes.TryGetValue("ns:" + name, out var node))
            return node;
          var dot = GroupingEnabled.Value ? name.LastIndexOf('.') : -1;
          node = NamespaceNode(dot < 0 ? "" : name.Substring(0, dot)).Add(CoverageNodeKind.Namespace, name.Substring(dot + 1));
          return nodes["ns:" + name] = node;
        }
        CoverageNode TypeNode(string name)
        {
          if (nodes.TryGetValue(name, out var node))
            return node;
          // a nested type is named after its outer type, which is a type of the module too
          var outer = Enumerable.Range(0, name.Length).Reverse().Where(i => name[i] == '.')
            .Select(i => name.Substring(0, i)).FirstOrDefault(typeNames.Contains);
          var dot = name.LastIndexOf('.');
          node = outer != null
            ? TypeNode(outer).Add(CoverageNodeKind.Type, name.Substring(outer.Length + 1))
            : NamespaceNode(dot < 0 ? "" : name.Substring(0, dot)).Add(CoverageNodeKind.Type, name.Substring(dot + 1));
          return nodes[name] = node;
        }
        foreach (var (_, type, method) in byModule)
        {
          // "Main (string[])": full names keep the parameters
          var name = settings?.ShowFullNames == true ? method.Name.Replace(" ", "") : method.Name.Split(' ')[0];
          var node = TypeNode(type.Name).Add(CoverageNodeKind.Method, name);
          node.File = method.File;
          node.Statements.AddRange(method.Statements.OrderBy(s => s.Line).ThenBy(s => s.Column));
        }
      }
      root.Complete();
      return root;
    }
  }

  /// <summary>
  /// How the next tree is built. This plain tree holds the same nodes in every processing mode and
  /// gives full names when asked (QualifiedName); the presentation settings choose whether method
  /// names show their parameters.
  /// </summary>
  public class CoverageTreeBuildConfigurator : ICoverageTreeBuildConfigurator
  {
    public bool SuppressBuild { get; set; }
    public TypeMembersProcessingMode TypeMembersProcessingMode { get; set; }
    public MetadataNodesPresentationSettings NodesPresentationSettings { get; set; }
    public bool PreBuildFullNodeNames { get; set; }
  }

  /// <summary>Whether hot spots are computed; no report here uses them, so none are.</summary>
  public class HotSpotsBuildConfigurator : IHotSpotsBuildConfigurator
  {
    public bool SuppressBuild { get; set; }
  }

  /// <summary>Puts an opened snapshot into the snapshot container of the workspace that holds this handler.</summary>
  public class SnapshotChangeHandler : ISnapshotChangeHandler
  {
    private readonly ILightContainer myWorkspaceContainer;

    public SnapshotChangeHandler(ILightContainer workspaceContainer) { myWorkspaceContainer = workspaceContainer; }

    public Task HandleSnapshotChanged(ICoverageSnapshot snapshot, LifetimeDefinition snapshotLifetime, bool isNew,
      IProgressIndicator progress) => Task.Run(() =>
      myWorkspaceContainer.GetComponent<IWorkspace>().SnapshotContainer.Value.GetComponent<CoverageTreeModel>()
        .Load(((CoverageSnapshot) snapshot).Data));
  }

  /// <summary>
  /// What the reports ask of the tree: method names with parameters, and the fuller processing mode
  /// when auto-properties are hidden or type members filtered.
  /// </summary>
  public class ReportBuilderSettings : IXmlReportBuilderSettings, IDetailedXmlReportBuilderSettings, ITeamCityReportBuilderSettings,
    INDependReportBuilderSettings, IJsonReportBuilderSettings, IHtmlReportBuilderSettings
  {
    public MetadataNodesPresentationSettings MetadataNodesPresentationSettings { get; } =
      new MetadataNodesPresentationSettings { ShowFullNames = true };

    public TypeMembersProcessingMode GetRequiredTypeMembersProcessingMode(bool hideAutoProperties, bool filterTypeMembers) =>
      hideAutoProperties || filterTypeMembers
        ? TypeMembersProcessingMode.BasicAndDFA
        : TypeMembersProcessingMode.TypeAndNamespaceNodesWithTypeMembersOnly;
  }
}
