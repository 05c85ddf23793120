/*
 * Builds an HTML coverage report from a snapshot. Source-server access and source search paths are
 * read from the parameter bag once, in the constructor, and kept in fields. Execute then hands
 * them, with the output path, to the HTML report builder it resolves from the snapshot container.
 * RequiresCoverageTree asks for a coverage tree with a fixed type-member mode and the HTML
 * builder's node presentation settings, and hot spots are never requested.
 */
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Contract.Reporting;
using JetBrains.dotCover.Workspace.Impl.CoverageTree.Model.Interface;
using JetBrains.dotCover.Workspace.Impl.Reporting.Model.Interface.Html;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Report
{
  internal class HtmlReportCommand : ISpecificReportCommand
  {
    private readonly bool myAllowSourceServersAccess;
    private readonly FileSystemPath[] mySourcesSearchPaths;

    public HtmlReportCommand([NotNull] CommandExecutionContext context, [NotNull] IParametersBag bag)
    {
      // When the bag gives no value this falls back to false, so source servers are used only when
      // asked for.
      myAllowSourceServersAccess =
        new BoolParameter(bag, "AllowSourceServersAccess").GetValueSafe(false);
      // Paths go through the context's path converter. With no value the array is empty, and
      // Execute then passes an empty list of search paths.
      mySourcesSearchPaths = new PathsParameter(bag, context.PathConverter, "SourcesSearchPaths")
        .GetValueSafe(EmptyArray<FileSystemPath>.Instance)
        .AsArray();
    }

    public bool RequiresHotSpots() => false;

    /// <summary>
    /// hideAutoProperties and filterTypeMembers are ignored here: the mode is always type and
    /// namespace nodes with type members only, unlike the NDepend command, which derives it from
    /// these flags.
    /// </summary>
    public bool RequiresCoverageTree(IWorkspace workspace, bool hideAutoProperties, bool filterTypeMembers,
      out TypeMembersProcessingMode? requiredTypeMembersProcessingMode,
      out MetadataNodesPresentationSettings requiredNodesPresentationSettings)
    {
      var reportBuilderSettings = workspace.GetComponent<IHtmlReportBuilderSettings>();
      requiredTypeMembersProcessingMode = TypeMembersProcessingMode.TypeAndNamespaceNodesWithTypeMembersOnly;
      requiredNodesPresentationSettings = reportBuilderSettings.MetadataNodesPresentationSettings;
      return true;
    }

    public Task Execute(ILightContainer snapshotContainer, FileSystemPath output, ReportFeatures reportFeatures)
    {
      // Search paths are turned into full-path strings, default proxy settings are used, and no
      // progress is reported.
      return snapshotContainer.GetComponent<IHtmlReportBuilder>().BuildReport(output.FullPath,
        reportFeatures.IncludeEnvironmentSpecificInfo, myAllowSourceServersAccess,
        mySourcesSearchPaths.Select(p => p.FullPath).ToArray(), CustomWebProxySettings.Default,
        NullProgressId.Instance);
    }
  }
}
