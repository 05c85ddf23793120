/*
 * Converts a coverage snapshot stored on disk into a zipped snapshot. The source and output
 * parameters are read and validated in the constructor, so bad input fails before Execute runs.
 * Execute then hands both storages to the snapshot manager taken from the component container.
 */
using System;
using JetBrains.Application.Progress;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.DataAccess.SnapshotCore.Dal.Interface;
using JetBrains.Profiler.Snapshot.Interface.Storage;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Zip
{
	internal class ZipCommand : IConsoleCommand
	{
		private readonly CommandExecutionContext myContext;
		private readonly IParameter<FileSystemPath> mySource;
		private readonly IParameter<FileSystemPath> myOutput;

		public ZipCommand(CommandExecutionContext context, IParametersBag bag)
		{
			myContext = context;
			mySource = new SourceParameter(bag, context.PathConverter);

			myOutput = new OutputParameter(bag, context.PathConverter);

			mySource.ValidateFileExists();
			myOutput.EnsureDirectoryExists();
		}

		public void Execute()
		{
			var source = new FileSystemStorageDescriptor(mySource.Value);
			var target = new ZipStreamStorageDescriptor(myOutput.Value);
			try
			{
				// No progress is reported, and any failure of the save is wrapped in
				// CommandExecutionException.
				myContext.ComponentContainer.GetComponent<ICoverageSnapshotManager>().SaveAs(source, target, NullProgressIndicator.Create());
			}
			catch (Exception ex)
			{
				throw new CommandExecutionException("Failed to create zipped snapshot", ex);
			}
		}
	}
}
