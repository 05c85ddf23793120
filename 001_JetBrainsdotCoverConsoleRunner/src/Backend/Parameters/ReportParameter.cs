/*
 * Decides from the parameters whether a coverage report is wanted and which builder makes it, then
 * builds that report from a snapshot file. The constructor consumes ReportType and related options
 * from the bag and picks an IReportBuilderCommand from the registry. BuildReport opens the
 * snapshot in a temporary workspace, applies the auto-property setting, and runs the chosen
 * builder. Exceptions other than ValidationException and CommandExecutionException are wrapped as
 * a CommandExecutionException, which maps to exit code -2.
 */
using System;
using System.Linq;
using JetBrains.Application.Progress;
using JetBrains.DataFlow;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands.Report;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Standard;
using JetBrains.dotCover.Core.Workspaces.Model;
using JetBrains.dotCover.Core.Workspaces.Model.Interface;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.dotCover.Workspace.Impl.WorkspaceCore.Model.Interface;
using JetBrains.Profiler.Snapshot.Interface.Storage;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class ReportParameter
  {
    private readonly CommandExecutionContext myContext;
    private readonly BoolParameter myHideAutoProperties;
    private readonly BoolParameter myIncludeEnvInfo;
    private readonly IReportBuilderCommand myCommand;

    /// <summary>
    /// In analyze mode a report is always prepared, using XML when no type is given.
    /// </summary>
    public ReportParameter(CommandExecutionContext context, IParametersBag bag, bool isModeAnalyze = false)
    {
      myContext = context;

      var reportType = new StringParameter(bag, "ReportType");
      // The early return leaves myCommand and the two option fields null, so WantToBuildReport is
      // false and BuildReport must not be called.
      if (!reportType.HasValue && !isModeAnalyze)
        return;

      var includeStatementInfo = new BoolParameter(bag, false, "IncludeStatementInfo");
      myHideAutoProperties = new BoolParameter(bag, false, "HideAutoProperties");
      myIncludeEnvInfo = new BoolParameter(bag, true, "IncludeEnvironmentSpecificInfo");

      var reportBuilderCommands = ConsoleRunnerCommandsRegistry.ReportBuilderCommands.AsCollection();
      // IncludeStatementInfo forces the TeamCity builder, even when ReportType names another type.
      if (includeStatementInfo.Value)
        myCommand = reportBuilderCommands.OfType<TeamCityReportBuilderCommand>().First();
      else if (!reportType.HasValue)
        myCommand = reportBuilderCommands.OfType<XmlReportBuilderCommand>().First();
      else
        myCommand = reportBuilderCommands.FirstOrDefault(x =>
          string.Equals(x.ReportType, reportType.Value, StringComparison.InvariantCultureIgnoreCase));

      if (myCommand == null)
        throw new ValidationException($"Unknown report type: '{reportType.Value}'");
      // The chosen builder takes its own options from the bag.
      myCommand.ConsumeParameters(context, bag);
    }

    public bool WantToBuildReport => myCommand != null;

    /// <summary>
    /// Without a report, the output is the snapshot itself, with the "dcvr" extension.
    /// </summary>
    public string DefaultExtension => myCommand == null ? "dcvr" : myCommand.DefaultExtension;

    public void BuildReport(FileSystemPath source, FileSystemPath output)
    {
      myContext.MessageWriter.WriteStatusMessage(Status.Normal, $"Report generation started [{DateTime.Now}]");

      try
      {
        var localWorkspaceFactory = myContext.ComponentContainer.GetComponent<ILocalWorkspaceFactory>();
        using (var workspace = new TransientWorkspace(localWorkspaceFactory))
        {
          var coverageSnapshotManager = workspace.GetComponent<ICoverageSnapshotManager>();
          var snapshotChangeHandler = workspace.GetComponent<ISnapshotChangeHandler>();
          // The snapshot lifetime is derived from the eternal lifetime and ends with the workspace
          // block, and the opened snapshot with it.
          using var snapshotLifetime = Lifetimes.Define(EternalLifetime.Instance);

          // The snapshot is opened directly from the source file on disk.
          var coverageSnapshot =
            coverageSnapshotManager.Open(new FileSystemStorageDescriptor(source), snapshotLifetime.Lifetime);
          snapshotChangeHandler.HandleSnapshotChanged(coverageSnapshot, snapshotLifetime,
            NullProgressIndicator.Create());

          var lifetimedContainer = workspace.SnapshotContainer.Value;
          var hidingTreeConfigurator = lifetimedContainer.GetComponent<IAutoPropertiesHidingCoverageTreeConfigurator>();
          // This setting must be applied before Execute, which builds the coverage tree.
          hidingTreeConfigurator.SetHideAutoProperties(myHideAutoProperties.Value);
          myCommand.Execute(lifetimedContainer, output, myIncludeEnvInfo.Value);
        }
      }
      catch (ValidationException)
      {
        throw;
      }
      catch (CommandExecutionException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new CommandExecutionException("Report generation failed", e);
      }

      // Reached only when generation succeeds, because every failure path throws.
      myContext.MessageWriter.WriteStatusMessage(Status.Normal, $"Report generation finished [{DateTime.Now}]");
    }
  }
}
