/*
 * The command for one report format: it says whether it needs hot spots or a coverage tree, then
 * writes the report from a snapshot container to the output path.
 */
using System.Threading.Tasks;
using JetBrains.Annotations;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.Reporting;
using JetBrains.dotCover.Workspace.Impl.CoverageTree.Model.Interface;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Report
{
  internal interface ISpecificReportCommand
  {
    bool RequiresHotSpots();

    /// <summary>
    /// When false is returned both out values are null; when true, the members processing mode is
    /// non-null.
    /// </summary>
    [ContractAnnotation("=>false,requiredTypeMembersProcessingMode:null" + ";" +
                        "=>true,requiredTypeMembersProcessingMode:notnull")]
    [ContractAnnotation("=>false,requiredNodesPresentationSettings:null")]
    bool RequiresCoverageTree(
      [NotNull] IWorkspace workspace, bool hideAutoProperties, bool filterTypeMembers,
      [CanBeNull] out TypeMembersProcessingMode? requiredTypeMembersProcessingMode,
      [CanBeNull] out MetadataNodesPresentationSettings requiredNodesPresentationSettings);

    [NotNull]
    Task Execute([NotNull] ILightContainer snapshotContainer, FileSystemPath output, ReportFeatures reportFeatures);
  }
}
