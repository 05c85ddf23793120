/*
 * Reads two optional profiler-control parameters, UseApi and the remote API endpoint, from a
 * parameter bag and checks them when the processor is built. Later, ApplyParameters writes the
 * chosen control kind into a coverage configuration. The constructor rejects either parameter when
 * an instance service is required or when the profiler's control mode forbids control. It also
 * rejects the two together, so at most one of them reaches ApplyParameters. Any invalid
 * combination therefore fails with a CommandExecutionException before a configuration is touched.
 */
using JetBrains.Annotations;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Profiler.Configuration.Options;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
    internal class ControlKindParametersProcessor : ICoverageConfigurationParametersProcessor
    {
        /// <summary>
        /// False when the UseApi parameter is absent; null in the endpoint field below means no
        /// endpoint was given.
        /// </summary>
        private readonly bool myUseApiValue;
        private readonly string myRemoteApiEndpointValue;

        public ControlKindParametersProcessor([NotNull] IParametersBag bag, bool instanceServiceRequired, IProfilerArgumentProcessor profilerArgumentProcessor)
        {
            var useApi = new BoolParameter(bag, "UseApi");
            var remoteApiEndpoint = new RemoteApiEndpointParameter(bag);

            myUseApiValue = useApi.GetValueSafe(false);
            myRemoteApiEndpointValue = remoteApiEndpoint.GetValueSafe(defaultValue: null);

            // The instance-ID checks run first, so when both that rule and the control-mode rule
            // are broken, the user sees the instance-ID message.
            if (instanceServiceRequired)
            {
                if (myUseApiValue)
                {
                    throw new CommandExecutionException($"Parameter '{useApi.ParameterName}' can't be used when instance ID is specified");
                }
                
                if (myRemoteApiEndpointValue != null)
                {
                    throw new CommandExecutionException($"Parameter '{remoteApiEndpoint.ParameterName}' can't be used when instance ID is specified");
                }
            }

            if (profilerArgumentProcessor.ProfilerControlMode == ProfilerControlMode.ControlForbidden)
            {
                if (myUseApiValue)
                {
                    throw new CommandExecutionException($"'{useApi.ParameterName}' parameter is not supported for this type of application");
                }
                
                if (myRemoteApiEndpointValue != null)
                {
                    throw new CommandExecutionException($"'{remoteApiEndpoint.ParameterName}' parameter is not supported for this type of application");
                }
            }

            // Reached only when neither earlier rule rejected the values, so this is the last
            // check before the processor is usable.
            if (myUseApiValue && myRemoteApiEndpointValue != null)
            {
                throw new CommandExecutionException($"Parameters '{useApi.ParameterName}' and '{remoteApiEndpoint.ParameterName}' can't be used simultaneously");
            }
        }

        public void ApplyParameters(ICoverageConfiguration configuration)
        {
            // When neither parameter was set, neither branch runs and the configuration's control
            // kind is left as it was; the constructor ensures both can't be set together.
            if (myUseApiValue)
            {
                configuration.SetControlKindSettings(ControlKind.ProfilerApiKind, null);
            }
            else if (myRemoteApiEndpointValue != null)
            {
                configuration.SetControlKindSettings(ControlKind.RemoteApiEndpointKind, myRemoteApiEndpointValue);
            }
        }
    }
}
