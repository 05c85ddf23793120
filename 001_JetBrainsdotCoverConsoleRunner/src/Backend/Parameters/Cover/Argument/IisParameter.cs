/*
 * Selects the IIS target in the coverage configuration, reading no parameters and ignoring the
 * exit code.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Cover.Argument
{
    using Core.ProfilerLauncher.Model.Interface;

    internal class IisParameter : ICoreArgumentParameter
    {
        public void Apply(ICoverageConfiguration configuration) => configuration.SetIisArgument();
        public void HandleExitCode(int? exitCode)
        {
        }
    }
}
