/*
 * Configures a Windows service target: a required service name, optional arguments and a
 * StartDependentServices flag. The arguments come from ServiceArguments or Arguments, and
 * AnalyzeServiceArguments controls path analysis of them. All three are passed to the
 * configuration in Apply, and exit codes are ignored.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Cover.Argument
{
    using Backend.Commands;
    using Backend.Parameters.Bag;
    using Backend.Parameters.Standard;
    using Core.ProfilerLauncher.Model.Interface;

    internal class ServiceParameter : ICoreArgumentParameter
    {
        private readonly StringParameter myServiceName;
        private readonly ArgumentsParameter myArguments;
        private readonly BoolParameter myStartDependentServices;

        public ServiceParameter(CommandExecutionContext context, IParametersBag bag)
        {
            myServiceName = new StringParameter(bag, "ServiceName");
            // Checked at construction, so a missing name fails before the arguments and flag keys
            // are consumed.
            myServiceName.ValidateHasValue();
            myArguments = new ArgumentsParameter(bag, context.PathConverter, new[] {"ServiceArguments", "Arguments"}, new[] {"AnalyzeServiceArguments"});
            myStartDependentServices = new BoolParameter(bag, paramKeys: "StartDependentServices");
        }

        public void Apply(ICoverageConfiguration configuration) =>
            configuration.SetWindowsServiceArgument(myServiceName.Value, myArguments.GetValueSafe(string.Empty), myStartDependentServices.Value);

        public void HandleExitCode(int? exitCode)
        {
        }
    }
}
