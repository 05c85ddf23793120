/*
 * Turns the report-related command-line parameters into an ordered list of report commands and
 * runs them against one coverage snapshot. The constructor validates the report types against the
 * output paths, applies the IncludeStatementInfo substitution, reads the shared options, and
 * creates one command per report type through CommandsRegistry. BuildReports opens the snapshot in
 * a temporary workspace. It asks every command what coverage tree and hot spots it needs, then
 * handles the snapshot change and applies the auto-property, file-mask and namespace-grouping
 * filters. After waiting for the tree, it runs the commands in order. Command i always writes to
 * output i, so the two lists must stay the same length and order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.Progress;
using JetBrains.dotCover.ClientCore.Workspaces.Model;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface.Metadata;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract.CoverageTree;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.dotCover.Workspace.Contract.Grouping;
using JetBrains.dotCover.Workspace.Contract.Reporting;
using JetBrains.dotCover.Workspace.Impl.CoverageTree.Model;
using JetBrains.dotCover.Workspace.Impl.CoverageTree.Model.Interface;
using JetBrains.dotCover.Workspace.Impl.HotSpots.Model.Interface;
using JetBrains.dotCover.Workspace.Impl.WorkspaceCore.Model.Interface;
using JetBrains.Lifetimes;
using JetBrains.Profiler.Snapshot.Interface.Storage;
using JetBrains.Threading;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Report
{
  internal class ReportBuilder
  {
    private readonly CommandExecutionContext myContext;

    /// <summary>
    /// Has the same count and order as myCommands, and stays null when the constructor returns
    /// early.
    /// </summary>
    private readonly IParameter<IReadOnlyList<FileSystemPath>> myOutputs;
    private readonly IParameter<bool> myHideAutoProperties;
    private readonly IParameter<IEnumerable<string>> myExcludeFileMasks;
    private readonly IParameter<bool> myIncludeEnvInfo;
    private readonly IParameter<PerTestInfoKind> myIncludeCoveragePerTest;
    private readonly bool myGroupNamespaces;
    /// <summary>
    /// Stays null when the report is optional and no report type was given; WantToBuildReports
    /// handles that case.
    /// </summary>
    private readonly IList<ISpecificReportCommand> myCommands;

    /// <summary>
    /// With reportIsOptional set, a missing ReportType parameter is not an error: the builder is
    /// left empty instead.
    /// </summary>
    public ReportBuilder(CommandExecutionContext context, IParametersBag bag, bool reportIsOptional = false)
    {
      myContext = context;

      // Assigned before the early return, so CollectPerTest works even when no reports are built.
      // The default is an array holding the enum's default value.
      myIncludeCoveragePerTest = new SingleValueEnumParameter<PerTestInfoKind>(bag, new PerTestInfoKind[1], true, "IncludePerTestInfo");

      var reports = new MultipleValuesEnumParameter<ReportType>(bag, "ReportType", "ReportTypes");
      // Returns before any output is read, leaving myOutputs and myCommands null.
      if (!reports.HasValue && reportIsOptional)
        return;
      if (reports.HasValue)
        reports.ValidateHasUniqueValues();

      // With no ReportType given, the list holds the single default enum value.
      var reportList = reports.GetValueSafe(new ReportType[1]).ToList();
      myOutputs = new OutputsParameter(bag, context.PathConverter);
      myOutputs.ValidateHasUniqueValues();

      // For example, with the types Html, Xml and Json but only two outputs, the message names
      // Json, the type that has no path.
      if (reportList.Count > myOutputs.Value.Count)
        throw new CommandExecutionException("Output files are not specified for the following report types: " +
                                            reportList.Skip(myOutputs.Value.Count).Select(rt => rt.ToString()).Join(", "));
      if (reportList.Count < myOutputs.Value.Count)
        throw new CommandExecutionException("Too many output files are specified");
      // Statement info needs a TeamCityXml report. An existing TeamCityXml entry is used as is.
      // Otherwise the first Xml entry is replaced in place, so its output path keeps the same
      // index. For example, [Html, Xml] becomes [Html, TeamCityXml].
      if (new BoolParameter(bag, "IncludeStatementInfo").GetValueSafe())
      {
        var xmlIndex = reportList.IndexOf(ReportType.TeamCityXml);
        if (xmlIndex < 0)
        {
          xmlIndex = reportList.IndexOf(ReportType.Xml);
          if (xmlIndex < 0)
            throw new ValidationException(
              $"Parameter 'IncludeStatementInfo' is not valid for {(reportList.Count == 1 ? $"'{reportList[0]}' report" : "specified report types")}");

          reportList[xmlIndex] = ReportType.TeamCityXml;
        }
      }

      myHideAutoProperties = new BoolParameter(bag, "HideAutoProperties");
      myExcludeFileMasks = new ExcludeFileMasksParameter(bag);
      myIncludeEnvInfo = new BoolParameter(bag, "IncludeEnvironmentSpecificInfo");
      
      // This runs after the substitution, so an Xml entry swapped for TeamCityXml no longer
      // counts. GroupNamespaces is ignored unless Html, Json or Xml remains.
      myGroupNamespaces = reportList.Contains(ReportType.Html) ||
                          reportList.Contains(ReportType.Json) ||
                          reportList.Contains(ReportType.Xml)
        ? new BoolParameter(bag, "GroupNamespaces").GetValueSafe()
        : false;

      myCommands = new List<ISpecificReportCommand>();
      foreach (var reportType in reportList)
      {
        var commandFactory = CommandsRegistry.TryGetSpecificReportCommandFactory(reportType);
        if (commandFactory == null)
          throw new ValidationException($"Unknown report type: '{reportType}'");

        // Only a status message is written; the report is still built, just without per-test info.
        if (!commandFactory.SupportIncludePerTestInfo && myIncludeCoveragePerTest.HasValue)
          context.MessageWriter.WriteStatusMessage(Status.Normal, $"The {reportType} report type does not support per-test coverage info: To show the info in the report, use XML, DetailedXM, NDependXML, or JSON report types.");

        myCommands.Add(commandFactory.Create(context, bag));
      }

      // Runs only after every check has passed, so a failed validation creates no directories.
      myOutputs.EnsureAllDirectoriesExist();
    }

    public bool WantToBuildReports
    {
      // The null check covers the early return in the constructor.
      get { return (myCommands?.Count ?? 0) > 0; }
    }

    public bool CollectPerTest => myIncludeCoveragePerTest.HasValue;

    public void BuildReports(FileSystemPath source)
    {
      // The "s" is added for any count other than one.
      myContext.MessageWriter.WriteStatusMessage(Status.Normal, $"Report{(myCommands.Count == 1 ? "" : "s")} generation started");
      try
      {
        // Disposing the workspace at the end of the block also ends changedLifetime, which is
        // declared inside it.
        using (var workspace = new TransientWorkspace(myContext.ComponentContainer.GetComponent<IWorkspaceFactory>()))
        {
          var snapshotManager = workspace.GetComponent<ICoverageSnapshotManager>();
          var snapshotChangeHandler = workspace.GetComponent<ISnapshotChangeHandler>();
          // The lifetime ends with the workspace block, and the opened snapshot with it.
          using var changedLifetime = Lifetime.Define(Lifetime.Eternal);
          var snapshot = snapshotManager.Open(new FileSystemStorageDescriptor(source), changedLifetime.Lifetime);

          bool hideAutoProperties = myHideAutoProperties.GetValueSafe();
          // A missing section gives null, and null > 0 is false. So the flag is true only if one
          // of the four filtered sections has at least one id.
          bool filterTypeMembers = snapshot.GetFilteredEventsSection()?.MetadataIds.Count > 0
                                   || snapshot.GetFilteredMethodsSection()?.MetadataIds.Count > 0
                                   || snapshot.GetFilteredPropertiesSection()?.MetadataIds.Count > 0
                                   || snapshot.GetFilteredTypesSection()?.MetadataIds.Count > 0;
          // Both build configurators are set before HandleSnapshotChanged runs, so the settings
          // are in place when the snapshot is handled.
          ConfigureCoverageTreeBuild(workspace, hideAutoProperties, filterTypeMembers);
          ConfigureHotSpotsBuild(workspace);

          snapshotChangeHandler.HandleSnapshotChanged(snapshot, changedLifetime, true, NullProgressIndicator.Create()).RunOrSleep();

          // The filters go through SnapshotContainer.Value, which is used only after the snapshot
          // change has been handled.
          workspace.SnapshotContainer.Value.GetComponent<IAutoPropertiesFilterConfigurator>().SetHideAutoProperties(hideAutoProperties).RunOrSleep();
          if (myExcludeFileMasks.HasValue)
            workspace.SnapshotContainer.Value.GetComponent<IDocumentsFilterConfigurator>().SetFilteredDocumentMasks(myExcludeFileMasks.Value).RunOrSleep();

          workspace.SnapshotContainer.Value.GetComponent<INamespaceGroupingConfigurator>().GroupingEnabled.Value = myGroupNamespaces;

          // Waits for the coverage tree to finish rebuilding after the filter and grouping
          // changes, so that every report sees them.
          workspace.SnapshotContainer.Value.GetComponent<ICoverageTreeStructureProvider>().WhenCurrentModificationFinished().RunOrSleep();

          // Environment-specific info is included by default when the parameter is absent.
          var reportFeatures = new ReportFeatures()
                               .WithEnvironmentSpecificInfo(myIncludeEnvInfo.GetValueSafe(true));

          if (myIncludeCoveragePerTest.HasValue)
          {
            // An explicit None still turns per-test info on, as OnCheckPoint; any other value is
            // passed through as given.
            reportFeatures = reportFeatures.WithPerTestInfo(myIncludeCoveragePerTest.Value == PerTestInfoKind.None
                  ? PerTestInfoKind.OnCheckPoint
                  : myIncludeCoveragePerTest.Value);
          }

          // The commands run one after another. Output i belongs to report type i as listed.
          for (var i = 0; i < myCommands.Count; i++)
          {
            myCommands[i].Execute(workspace.SnapshotContainer.Value, myOutputs.Value[i], reportFeatures).RunOrSleep();
          }
        }
      }
      catch (ValidationException)
      {
        // Validation and command errors already carry their own messages, so they pass through
        // unwrapped.
        throw;
      }
      catch (CommandExecutionException)
      {
        throw;
      }
      catch (AggregateException e)
      {
        // The AggregateException is unwrapped to its base exception, so the cause is reported
        // instead of the wrapper.
        throw new CommandExecutionException($"Report{(myCommands.Count == 1 ? "" : "s")} generation failed", e.GetBaseException());
      }
      catch (Exception e)
      {
        throw new CommandExecutionException($"Report{(myCommands.Count == 1 ? "" : "s")} generation failed", e);
      }

      // Reached only on success, because every catch above throws.
      myContext.MessageWriter.WriteStatusMessage(Status.Normal, $"Report{(myCommands.Count == 1 ? "" : "s")} generation finished");
    }

    /// <summary>
    /// Merges what each command needs into one tree build. The build is on if any command needs a
    /// tree. The processing mode is the highest requested, compared by enum value. The presentation
    /// settings are the first non-null ones in command order.
    /// </summary>
    private void ConfigureCoverageTreeBuild(IWorkspace workspace, bool hideAutoProperties, bool filterTypeMembers)
    {
      var coverageTreeBuildConfigurator = workspace.GetComponent<ICoverageTreeBuildConfigurator>();

      var isRequired = false;
      TypeMembersProcessingMode? typeMembersProcessingMode = null;
      MetadataNodesPresentationSettings nodesPresentationSettings = null;
      
      foreach (var reportCommand in myCommands)
      {
        TypeMembersProcessingMode? cmdProcessingMode;
        MetadataNodesPresentationSettings cmdPresentationSettings;
        if (!reportCommand.RequiresCoverageTree(workspace, hideAutoProperties, filterTypeMembers,
                                                out cmdProcessingMode,
                                                out cmdPresentationSettings))
          continue;

        isRequired = true;
        // The first command that needs a tree sets the mode, and later commands can only raise it.
        if (!typeMembersProcessingMode.HasValue || cmdProcessingMode > typeMembersProcessingMode.Value)
          typeMembersProcessingMode = cmdProcessingMode;
        if (nodesPresentationSettings == null)
          nodesPresentationSettings = cmdPresentationSettings;
        
      }

      // No command needs a tree, as when only uncovered-lines reports are requested, so the build
      // is skipped.
      if (!isRequired)
      {
        coverageTreeBuildConfigurator.SuppressBuild = true;
        return;
      }

      coverageTreeBuildConfigurator.TypeMembersProcessingMode = typeMembersProcessingMode.Value;
      // Without presentation settings, full node names are not pre-built.
      if (nodesPresentationSettings == null)
        return;

      coverageTreeBuildConfigurator.NodesPresentationSettings = nodesPresentationSettings;
      coverageTreeBuildConfigurator.PreBuildFullNodeNames = true;
    }

    private void ConfigureHotSpotsBuild(IWorkspace workspace)
    {
      var hotSpotsBuildConfigurator = workspace.GetComponent<IHotSpotsBuildConfigurator>();
      // Hot spots are built only if some command asks for them.
      hotSpotsBuildConfigurator.SuppressBuild = !myCommands.Any(c => c.RequiresHotSpots());
    }
  }
}
