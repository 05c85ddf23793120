/*
 * Decides from the parameter bag whether a coverage report is wanted and which registered builder
 * command produces it, then builds that report from a snapshot file. The constructor reads the
 * report options and picks the command, which then consumes its own options from the same bag.
 * BuildReport opens the snapshot in a temporary workspace and applies the auto-property and
 * file-mask filters. It then waits for the coverage tree to settle and hands the snapshot
 * container to the command. If no ReportType is given outside analyze mode, no command is chosen
 * and the option fields stay null.
 */
using System;
using System.Linq;
using JetBrains.Application.Progress;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Report;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Standard;
using JetBrains.dotCover.Core.Workspaces.Model;
using JetBrains.dotCover.Core.Workspaces.Model.Interface;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;
using JetBrains.dotCover.Workspace.Contract.CoverageTree;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.dotCover.Workspace.Impl.WorkspaceCore.Model.Interface;
using JetBrains.Profiler.Snapshot.Interface.Storage;
using JetBrains.DataFlow;
using JetBrains.Threading;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Report
{
  internal class ReportParameter
  {
    private readonly CommandExecutionContext myContext;
    private readonly IReportBuilderCommand myCommand;
    private readonly BoolParameter myHideAutoProperties;
    private readonly BoolParameter myIncludeEnvInfo;
    private readonly ExcludeFileMasksParameter myExcludeFileMasks;

    public ReportParameter(CommandExecutionContext context, IParametersBag bag, bool isModeAnalyze = false)
    {
      myContext = context;

      StringParameter reportType = new StringParameter(bag, "ReportType");
      // Returning here leaves myCommand null, so WantToBuildReport is false and DefaultExtension
      // falls back to dcvr. The option fields read later by BuildReport are also left unset.
      if (!reportType.HasValue && !isModeAnalyze)
        return;

      BoolParameter includeStatementInfo = new BoolParameter(bag, false, "IncludeStatementInfo");
      myHideAutoProperties = new BoolParameter(bag, false, "HideAutoProperties");
      myIncludeEnvInfo = new BoolParameter(bag, true, "IncludeEnvironmentSpecificInfo");
      myExcludeFileMasks = new ExcludeFileMasksParameter(bag);
      var reportBuilderCommands = ConsoleRunnerCommandsRegistry.ReportBuilderCommands.AsCollection();
      // Selection order: IncludeStatementInfo forces the TeamCity builder whatever ReportType
      // says. Failing that, a missing ReportType (analyze mode) gives the XML builder. Otherwise
      // the builder whose ReportType matches case-insensitively is used, so "xml" and "XML" pick
      // the same one.
      if (includeStatementInfo.Value)
        myCommand = reportBuilderCommands.OfType<TeamCityReportBuilderCommand>().First();
      else if (!reportType.HasValue)
        myCommand = reportBuilderCommands.OfType<XmlReportBuilderCommand>().First();
      else
        myCommand = reportBuilderCommands.FirstOrDefault(
          x => string.Equals(x.ReportType, reportType.Value, StringComparison.InvariantCultureIgnoreCase));
      // Only the lookup by name can leave null here, because First() throws on its own when no
      // builder of the requested type is registered.
      if (myCommand == null)
        throw new ValidationException("Unknown report type: '" + reportType.Value + "'");
      // The chosen command reads its own options from the bag now, so anything it raises surfaces
      // during construction, before BuildReport runs.
      myCommand.ConsumeParameters(context, bag);
    }

    public bool WantToBuildReport => myCommand != null;

    public string DefaultExtension => myCommand == null ? "dcvr" : myCommand.DefaultExtension;

    public void BuildReport(FileSystemPath source, FileSystemPath output)
    {
      myContext.MessageWriter.WriteStatusMessage(Status.Normal, "Report generation started [{0}]",DateTime.Now);
      try
      {
        using (TransientWorkspace workspace = new TransientWorkspace(
          myContext.ComponentContainer.GetComponent<ILocalWorkspaceFactory>()))
        {
          ICoverageSnapshotManager snapshotManager = workspace.GetComponent<ICoverageSnapshotManager>();
          ISnapshotChangeHandler snapshotChangeHandler = workspace.GetComponent<ISnapshotChangeHandler>();
          // The lifetime ends with the workspace block, and the opened snapshot with it.
          using LifetimeDefinition lifetimeDefinition = Lifetimes.Define(EternalLifetime.Instance);
          var snapshot = snapshotManager.Open(new FileSystemStorageDescriptor(source), lifetimeDefinition.Lifetime);
          // Blocks with no time limit until the opened snapshot has been handled.
          // SnapshotContainer.Value is read only after this, so the wait has to come first.
          snapshotChangeHandler.HandleSnapshotChanged(snapshot, lifetimeDefinition, true, NullProgressIndicator.Create())
            .RunOrSleep(TimeSpan.MaxValue);          
          IAutoPropertiesFilterConfigurator autoPropertiesFilterConfigurator =
            workspace.SnapshotContainer.Value.GetComponent<IAutoPropertiesFilterConfigurator>();
          // Both filters are set before the coverage tree wait below, so the tree the report reads
          // reflects hidden auto-properties and excluded documents.
          autoPropertiesFilterConfigurator.SetHideAutoProperties(myHideAutoProperties.Value);
          if (myExcludeFileMasks.HasValue)
          {
            IDocumentsFilterConfigurator documentsFilterConfigurator =
              workspace.SnapshotContainer.Value.GetComponent<IDocumentsFilterConfigurator>();
            documentsFilterConfigurator.SetFilteredDocumentMasks(myExcludeFileMasks.Value);
          }

          ICoverageTreeStructureProvider coverageTreeStructureProvider =
            workspace.SnapshotContainer.Value.GetComponent<ICoverageTreeStructureProvider>();
          // Waits for any tree modification still in progress, including one triggered by the
          // filter changes, before the command writes the output.
          coverageTreeStructureProvider.WhenCurrentModificationFinished().RunOrSleep(TimeSpan.MaxValue);
          myCommand.Execute(workspace.SnapshotContainer.Value, output, myIncludeEnvInfo.Value);
        }
      }
      catch (ValidationException)
      {
        // Validation and command execution errors pass through unchanged. Only other exceptions
        // are wrapped, so a failure is never wrapped twice.
        throw;
      }
      catch (CommandExecutionException)
      {
        throw;
      }
      catch (Exception ex)
      {
        throw new CommandExecutionException("Report generation failed", ex);
      }
      // Written only on success, since every catch branch rethrows.
      myContext.MessageWriter.WriteStatusMessage(Status.Normal, "Report generation finished [{0}]", DateTime.Now);

    }
  }
}
