/*
 * Configures a standalone executable target. It collects the executable, working directory,
 * arguments, console inheritance, process filters and exit-code mode from the bag, unless the
 * caller supplies some of them. Checks are split: the executable value must exist at construction,
 * while files and directories are checked on disk only in Apply. HandleExitCode later maps a
 * nonzero target exit code onto the runner's exit code.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Cover.Argument
{
    using Backend.Commands;
    using Backend.Parameters.Bag;
    using Backend.Parameters.Standard;
    using Core.ProfilerLauncher.Model.Interface;
    using JetBrains.Annotations;
    using JetBrains.Util;

    internal class StandaloneParameter : ICoreArgumentParameter
    {
        private readonly CommandExecutionContext myContext;
        private readonly IParameter<FileSystemPath> myTargetExecutable;
        private readonly IParameter<FileSystemPath> myTargetWorkDir;
        private readonly ProcessFiltersParameter myProcessFilters;
        private readonly BoolParameter myInheritConsole;
        private readonly IParameter<string> myTargetArguments;
        private readonly IParameter<bool> myReturnTargetExitCode;

        public StandaloneParameter(
            [NotNull] CommandExecutionContext context, [NotNull] IParametersBag bag,
            [CanBeNull] IParameter<FileSystemPath> targetExecutable = null,
            [CanBeNull] IParameter<FileSystemPath> targetWorkDir = null,
            [CanBeNull] IParameter<string> targetArguments = null,
            [CanBeNull] IParameter<bool> returnTargetExitCode = null)
        {
            // A caller-supplied parameter replaces the bag lookup, so the keys named here are read
            // only when none is passed.
            myTargetExecutable = targetExecutable ?? new PathParameter(bag, context.PathConverter, "TargetExecutable", "Executable");
            myTargetWorkDir = targetWorkDir ?? new PathParameter(bag, context.PathConverter, "TargetWorkingDir", "WorkingDir", "WorkDir");
            myTargetArguments = targetArguments ?? new ArgumentsParameter(bag, context.PathConverter, new[] {"TargetArguments", "Arguments"},
                new[] {"AnalyzeTargetArguments", "AnalyseTargetArguments"});

            myContext = context;
            // Checks only that a value was given; whether the file exists is checked later, in
            // Apply.
            myTargetExecutable.ValidateHasValue();
            // InheritConsole defaults to true. Apply inverts it to decide whether the target's
            // console closes on exit.
            myInheritConsole = new BoolParameter(bag, true, paramKeys: "InheritConsole");
            myProcessFilters = new ProcessFiltersParameter(bag);
            myReturnTargetExitCode = returnTargetExitCode ?? new ReturnTargetExitCodeParameter(bag);
        }

        public void Apply(ICoverageConfiguration coverageConfiguration)
        {
            var targetExecutable = myTargetExecutable.Value;
            if (!targetExecutable.ExistsFile)
                throw new CommandExecutionException($"Target executable '{targetExecutable}' doesn't exist");

            // Without an explicit working directory, the executable's own directory is used; for
            // example, tools/run.exe runs in tools.
            var targetWorkDir = myTargetWorkDir.HasValue ? myTargetWorkDir.Value : targetExecutable.Directory;
            if (!targetWorkDir.ExistsDirectory)
                throw new CommandExecutionException($"Target working directory '{targetWorkDir}' doesn't exist");

            var targetArguments = myTargetArguments.GetValueSafe(string.Empty);
            var processFilters = myProcessFilters.GetValueSafe();
            // With the default InheritConsole of true, this is false, so the console is not
            // closed.
            var closeTargetConsoleOnExit = !myInheritConsole.Value;
            coverageConfiguration.SetStandaloneArgument(targetExecutable.FullPath, targetArguments, targetWorkDir.FullPath, closeTargetConsoleOnExit, processFilters);
        }

        public void HandleExitCode(int? exitCode)
        {
            // A null exit code or 0 leaves the runner's exit code untouched.
            if (!exitCode.HasValue || exitCode.Value == 0)
                return;

            myContext.MessageWriter.WriteStatusMessage(Status.Warning, "Analyzed application exited with code '{0}'", exitCode);
            // For example, a target exiting with 5 makes the runner exit with 5 when
            // ReturnTargetExitCode is true, and with -3 otherwise.
            myContext.ExitCode = myReturnTargetExitCode.Value ? exitCode.Value : -3;
        }
    }
}
