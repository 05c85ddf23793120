/*
 * Declares the contracts for building coverage reports: the features a report may add, the
 * interface each report builder implements and the settings each builder supplies to shape the
 * coverage tree. Most builders take an output path, a progress id and a ReportFeatures object. The
 * Html builder instead takes its options one by one, including source search paths and proxy
 * settings. Each per-report settings interface adds nothing to IReportBuilderSettings, so one
 * class can implement them all.
 */
using System.Threading.Tasks;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.Impl.CoverageTree.Model.Interface;

namespace JetBrains.dotCover.Workspace.Contract.Reporting
{
  public enum PerTestInfoKind
  {
    None,
    OnCheckPoint,
    OnTest
  }

  /// <summary>What a report adds beyond coverage: machine-specific info and per-test info.</summary>
  public class ReportFeatures
  {
    /// <summary>
    /// Starts true, so a report includes machine-specific info unless
    /// WithEnvironmentSpecificInfo(false) is called.
    /// </summary>
    public bool IncludeEnvironmentSpecificInfo { get; private set; } = true;

    /// <summary>
    /// Stays null until WithPerTestInfo sets it; null and None are different values, so "not
    /// chosen" can be told apart from "chosen: none".
    /// </summary>
    public PerTestInfoKind? PerTestInfo { get; private set; }

    /// <summary>
    /// Sets the value on this instance and returns the same instance, so calls chain, as in new
    /// ReportFeatures().WithEnvironmentSpecificInfo(false).WithPerTestInfo(PerTestInfoKind.OnTest).
    /// Nothing is copied, so anyone holding the object sees the change.
    /// </summary>
    public ReportFeatures WithEnvironmentSpecificInfo(bool include)
    {
      IncludeEnvironmentSpecificInfo = include;
      return this;
    }

    public ReportFeatures WithPerTestInfo(PerTestInfoKind kind)
    {
      PerTestInfo = kind;
      return this;
    }
  }

  public interface ISummaryXmlReportBuilder
  {
    Task BuildReport(string output, IProgressId progressId, ReportFeatures reportFeatures);
  }

  public interface IUncoveredLinesReportBuilder
  {
    Task BuildReport(string output, string sourcesRoot, IProgressId progressId);
  }

  /// <summary>How a report builder wants the tree's nodes laid out.</summary>
  public interface IReportBuilderSettings
  {
    MetadataNodesPresentationSettings MetadataNodesPresentationSettings { get; }
    /// <summary>
    /// Both flags false gives the lighter mode; either flag true asks for the fuller one.
    /// </summary>
    TypeMembersProcessingMode GetRequiredTypeMembersProcessingMode(bool hideAutoProperties, bool filterTypeMembers);
  }
}

namespace JetBrains.dotCover.Workspace.Impl.CoverageTree.Model.Interface
{
  /// <summary>How much of a type's members the coverage tree holds; a larger value holds more.</summary>
  public enum TypeMembersProcessingMode
  {
    /// <summary>
    /// Declared from less to more, so BasicAndDFA compares greater; reordering would change which
    /// mode counts as larger.
    /// </summary>
    TypeAndNamespaceNodesWithTypeMembersOnly,
    BasicAndDFA
  }

  public class MetadataNodesPresentationSettings
  {
    public bool ShowFullNames { get; set; }
  }
}

namespace JetBrains.dotCover.Workspace.Impl.Reporting.Model.Interface.Xml
{
  using JetBrains.dotCover.Workspace.Contract.Reporting;

  public interface IXmlReportBuilderSettings : IReportBuilderSettings { }
  public interface IDetailedXmlReportBuilderSettings : IReportBuilderSettings { }
  public interface ITeamCityReportBuilderSettings : IReportBuilderSettings { }
  public interface INDependReportBuilderSettings : IReportBuilderSettings { }

  public interface IXmlReportBuilder
  {
    Task BuildReport(string output, IProgressId progressId, ReportFeatures reportFeatures);
  }

  public interface IDetailedXmlReportBuilder
  {
    Task BuildReport(string output, IProgressId progressId, ReportFeatures reportFeatures);
  }

  public interface ITeamCityReportBuilder
  {
    Task BuildReport(string output, IProgressId progressId, ReportFeatures reportFeatures);
  }

  public interface INDependReportBuilder
  {
    Task BuildReport(string output, IProgressId progressId, ReportFeatures reportFeatures);
  }
}

namespace JetBrains.dotCover.Workspace.Impl.Reporting.Model.Interface.Json
{
  using JetBrains.dotCover.Workspace.Contract.Reporting;

  public interface IJsonReportBuilderSettings : IReportBuilderSettings { }

  public interface IJsonReportBuilder
  {
    Task BuildReport(string output, IProgressId progressId, ReportFeatures reportFeatures);
  }
}

namespace JetBrains.dotCover.Workspace.Impl.Reporting.Model.Interface.Html
{
  using JetBrains.dotCover.Workspace.Contract.Reporting;

  public interface IHtmlReportBuilderSettings : IReportBuilderSettings { }

  public interface IHtmlReportBuilder
  {
    Task BuildReport(string output, bool includeEnvironmentSpecificInfo, bool allowSourceServersAccess,
      string[] sourcesSearchPaths, CustomWebProxySettings proxySettings, IProgressId progressId);
  }

  /// <summary>The proxy through which source servers are reached; the default uses none.</summary>
  public class CustomWebProxySettings
  {
    /// <summary>
    /// Has no members, so every instance is equivalent; this shared one avoids creating new ones.
    /// </summary>
    public static readonly CustomWebProxySettings Default = new CustomWebProxySettings();
  }
}

namespace JetBrains.dotCover.Workspace.Contract.Infrastructure
{
  /// <summary>Identifies a progress that a long operation reports to.</summary>
  public interface IProgressId { }

  public sealed class NullProgressId : IProgressId
  {
    /// <summary>
    /// A shared id for callers with no progress to report; the service contracts list
    /// NullProgressId as a known type so it can be sent over WCF.
    /// </summary>
    public static readonly NullProgressId Instance = new NullProgressId();
  }
}
