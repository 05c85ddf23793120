/*
 * Configures the "everything" coverage target. A start-instance value must be present at
 * construction, and the optional process filters are passed to the configuration in Apply. Exit
 * codes are ignored.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Cover.Argument
{
    using Backend.Instance;
    using Backend.Parameters.Bag;
    using Core.ProfilerLauncher.Model.Interface;
    using Workspace.Contract.Filtering;

    internal class EverythingParameter : ICoreArgumentParameter
    {
        private readonly ProcessFiltersParameter myProcessFiltersParameter;

        public EverythingParameter(IParametersBag bag, StartInstanceParameter startInstance)
        {
            // Runs before the filters are read, so a missing instance fails before the
            // ProcessFilters key is consumed.
            startInstance.ValidateHasValue();
            myProcessFiltersParameter = new ProcessFiltersParameter(bag);
        }

        public void Apply(ICoverageConfiguration configuration) =>
            configuration.SetEverythingArgument(myProcessFiltersParameter.GetValueSafe<ProcessFilterSet>());

        public void HandleExitCode(int? exitCode)
        {
        }
    }
}
