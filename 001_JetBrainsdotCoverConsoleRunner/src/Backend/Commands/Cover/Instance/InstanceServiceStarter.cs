/*
 * Runs an RD server that exposes a profiling instance to outside commands when the Instance
 * parameter is given. AssertProfilerArgumentIsCompatible and AssertCanBeStarted reject a
 * mismatched control mode and an ID already in use. Start then hosts the service on its own
 * single-thread scheduler under a nested lifetime, records the ID-to-port mapping and prints the
 * ready line. The listener created in the constructor gathers warnings and errors for the service.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Collections.Viewable;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Impl;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Lifetimes;
using JetBrains.ProfilingInstance;
using JetBrains.Threading;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Instance
{
  internal class InstanceServiceStarter : ICoverageConfigurationParametersProcessor
  {
    private readonly CommandExecutionContext myContext;
    private readonly StatusMessagesListener myStatusMessagesListener;
    private readonly IParameter<string> myInstance;
    private readonly IParameter<bool> myCoverImmediately;

    public InstanceServiceStarter([NotNull] CommandExecutionContext context, [NotNull] IParametersBag bag)
    {
      myInstance = new InstanceIdParameter(bag, InstanceConstants.InstanceParameterName);
      myContext = context;
      // Subscribed in the constructor and tied to the runner lifetime, so status messages written
      // before Start are captured too.
      myStatusMessagesListener = new StatusMessagesListener(myContext.ConsoleRunnerLifetime, myContext.MessageWriter);
      myCoverImmediately = new BoolParameter(bag, "CoverImmediately", "StartImmediately");
    }


    public bool ShouldStartService => myInstance.HasValue;


    public void AssertProfilerArgumentIsCompatible([NotNull] IProfilerArgumentProcessor profilerArgumentProcessor)
    {
      // An InstanceCommandsOnly processor needs an instance ID; the message also names
      // StartInstance as the other accepted route.
      if (!myInstance.HasValue && profilerArgumentProcessor.ProfilerControlMode == ProfilerControlMode.InstanceCommandsOnly)
        throw new ValidationException("'{0}' or '{1}' parameters are required".FormatEx(
          InstanceConstants.InstanceParameterName, InstanceConstants.StartInstanceParameterName));

      // Under ControlForbidden an instance ID is rejected as a command execution error rather than
      // a validation error.
      if (myInstance.HasValue && profilerArgumentProcessor.ProfilerControlMode == ProfilerControlMode.ControlForbidden)
        throw new CommandExecutionException("The '{0}' parameter is not supported for this type of application".FormatEx(
          InstanceConstants.InstanceParameterName));
    }


    public void AssertCanBeStarted()
    {
      // Value is read without a HasValue check, so this is meant for runs where ShouldStartService
      // is true.
      if (InstanceIdToPortMapper.InstanceExists(myInstance.Value))
        throw new CommandExecutionException("Specified instance ID is already in use: '{0}'".FormatEx(myInstance.Value));
    }


    public void Start(
      Lifetime lifetime,
      IMeasureProfilingInstance profilingInstance)
    {
      myContext.MessageWriter.WriteInternalMessage("Starting instance service");
      var instanceService = new InstanceService(profilingInstance, myStatusMessagesListener, myContext.MessageWriter);
      var nestedLifetimeDefinition = lifetime.CreateNested();
      var scheduler = SingleThreadScheduler.RunOnSeparateThread(nestedLifetimeDefinition.Lifetime, "InstanceServiceScheduler");
      // On outer termination the service is stopped, then the scheduler gets up to 5 seconds to
      // become idle; a timeout is only logged.
      lifetime.OnTermination(() =>
      {
        instanceService.Stop();
        myContext.MessageWriter.WriteInternalMessage("Waiting for instance service to be idle");
        //The communication with the service is finsihed at this point so do not wait more than 5 seconds
        if (!JetDispatcher.RunOrSleep(() => !scheduler.IsIdle, TimeSpan.FromSeconds(5), OnWaitTimeout.ReturnFalse))
          myContext.MessageWriter.WriteInternalMessage("Failed to wait for instance service to be idle within timeout: {0} sec".FormatEx(5));
      });

      // Starts listening on the dedicated scheduler and returns the chosen port through
      // instancePort.
      InstanceServiceRdProtocolBootstrapper.RunServer(nestedLifetimeDefinition.Lifetime, instanceService, scheduler, out var instancePort);

      // Stores the port under the instance ID in the same mapper that AssertCanBeStarted queries,
      // passing the nested lifetime.
      InstanceIdToPortMapper.SaveInstancePort(nestedLifetimeDefinition.Lifetime, myInstance.Value, instancePort);

      myContext.MessageWriter.WriteStatusMessage(Status.Normal, 
        "{0}: InstanceId='{1}', Port={2}".FormatEx(InstanceConstants.InstanceStartedMessagePrefix, myInstance.Value, instancePort));
      OrphanedConsole.DropWriteFaults();
    }

    public void ApplyParameters(ICoverageConfiguration configuration)
    {
      // Only an instance run sets start-immediately; it defaults to true when neither
      // CoverImmediately nor StartImmediately is given.
      if (myInstance.HasValue)
        configuration.SetStartImmediately(myCoverImmediately.GetValueSafe(true));
    }
  }
}
