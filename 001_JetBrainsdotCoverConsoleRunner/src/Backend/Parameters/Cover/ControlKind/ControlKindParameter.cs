/*
 * Chooses how the profiling session is controlled: by a start instance, the local API (UseApi) or
 * a remote API endpoint. At most one may be set. The constructor collects the names of those given
 * and throws ValidationException listing them when there is more than one. Apply checks them in
 * the same order and applies the first one set. If none is set, the configuration is left
 * unchanged.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Cover.ControlKind
{
    using System.Collections.Generic;
    using Backend.Commands;
    using Backend.Instance;
    using Backend.Parameters.Bag;
    using Backend.Parameters.Standard;
    using Core.ProfilerLauncher.Model.Interface;
    using JetBrains.Profiler.Configuration.Options;
    using JetBrains.ProfilingInstance;
    using JetBrains.Util;

    internal class ControlKindParameter : IControlKindParameter
    {
        private readonly StartInstanceParameter myInstance;
        private readonly BoolParameter myUseApi;
        private readonly StringParameter myRemoteApiEndpoint;

        public ControlKindParameter(CommandExecutionContext context, IParametersBag bag, StartInstanceParameter startInstance = null, StringParameter remoteApiEndpoint = null)
        {
            // A caller may pass instance and endpoint parameters it already created; otherwise
            // they are read from the bag here.
            myInstance = startInstance ?? new StartInstanceParameter(context.ConsoleRunnerLifetime, context.MessageWriter, bag);
            myUseApi = new BoolParameter(bag, paramKeys: "UseApi");
            myRemoteApiEndpoint = remoteApiEndpoint ?? new StringParameter(bag, "RemoteApiEndpoint");

            var parameterNames = new List<string>();

            if (myInstance.HasValue)
                parameterNames.Add(myInstance.Name);

            // UseApi counts only when true, while the other two count whenever they have a value.
            if (myUseApi.Value)
                parameterNames.Add(myUseApi.Name);

            if (myRemoteApiEndpoint.HasValue)
                parameterNames.Add(myRemoteApiEndpoint.Name);

            // For example, UseApi true together with an endpoint gives two names, and construction
            // fails.
            if (parameterNames.Count > 1)
            {
                var parameters = parameterNames.AggregateString(", ", (builder, arg) => builder.AppendFormat("'{0}'", arg));
                throw new ValidationException($"Incompatible parameters: {parameters}");
            }
        }

        public void Apply(ICoverageConfiguration configuration)
        {
            if (myInstance.HasValue)
            {
                myInstance.Apply(configuration);
                return;
            }

            if (myUseApi.Value)
            {
                configuration.SetControlKindSettings(ControlKind.Api);
                return;
            }

            if (myRemoteApiEndpoint.HasValue)
                configuration.SetControlKindSettings(ControlKind.RemoteApi, myRemoteApiEndpoint.Value);
        }

        /// <summary>
        /// Delegates to the instance parameter whether or not it holds a value.
        /// </summary>
        public void RegisterProfilingInstance(IMeasureProfilingInstance instance) => myInstance.RegisterProfilingInstance(instance);
    }
}
