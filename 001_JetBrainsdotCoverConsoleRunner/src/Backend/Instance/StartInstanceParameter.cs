/*
 * Turns a configured instance id into a remotely controlled coverage session. Apply checks that no
 * process already serves that id, creates a measure remote controller and the WCF service for it,
 * and switches the coverage configuration to remote control. RegisterProfilingInstance later
 * starts the service and prints the ready message. When no instance value is given, every step
 * returns without doing anything.
 */
using System;
using System.Linq;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Standard;
using JetBrains.dotCover.Core.ProfilerLauncher.Model;
using JetBrains.dotCover.Core.ProfilerLauncher.Model.Interface;
using JetBrains.Common.UnitTesting.ControlKindProviders.RemoteApi.Measure;
using JetBrains.DataFlow;
using JetBrains.dotCover.Shared;
using JetBrains.Profiler.Configuration.Options;
using JetBrains.ProfilingInstance;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Instance
{
  internal class StartInstanceParameter : IParameter<string>
  {
    private readonly Lifetime myLifetime;
    private readonly IMessageWriter myMessageWriter;
    /// <summary>
    /// StartNewInstanceParameter passes this prefix to its process launcher as the marker of a
    /// started child.
    /// </summary>
    public const string InstanceStartedMessagePrefix = "Instance started and ready to accept commands";
    private readonly BoolParameter myStartImmediately;

    private DotCoverWcfService myDotCoverWcfService;

    private readonly InstanceParameter myInstance;

    public StartInstanceParameter(
      Lifetime lifetime,
      IMessageWriter messageWriter,
      IParametersBag bag)
    {
      myLifetime = lifetime;
      myMessageWriter = messageWriter;
      myInstance = new InstanceParameter(bag);

      if (!myInstance.HasValue)
        return;

      // Created only when an instance id is given, so it stays null otherwise; either of the two
      // names is accepted.
      myStartImmediately = new BoolParameter(bag, true, ["CoverImmediately", "StartImmediately"]);
    }

    public void Apply(ICoverageConfiguration configuration)
    {
      if (!myInstance.HasValue)
        return;

      // Fails early if any process already answers on the pipe address for this id.
      var isFreeSlot = DotCoverWcfService.CheckIsFree(myInstance.Value);
      if (!isFreeSlot)
        throw new CommandExecutionException($"Specified Instance identifier is already in use: '{myInstance.Value}'");

      // The start-immediately value and the executable filter below go to the controller.
      var measureRemoteController = new MeasureRemoteController(myLifetime, null, myStartImmediately.Value, null, ConnectionsFilter);
      myDotCoverWcfService = new DotCoverWcfService(myLifetime, myInstance.Value, myMessageWriter, measureRemoteController);
      // Switches coverage control to Remote, using the controller's connection string.
      configuration.SetControlKindSettings(ControlKind.Remote, measureRemoteController.ConnectionString);
    }

    private MeasureRemoteController.Acceptance ConnectionsFilter(JetBrains.Profiler.Windows.RemoteApi.IMeasureAcceptParameters arg)
    {
      // Only the file name of the connecting executable is compared, ignoring case, with
      // ProfilerLauncher.ExcludeExecutables. A match is refused and every other executable is
      // accepted.
      var incomingExecutable = System.IO.Path.GetFileName(arg.ConnectionInfo.FileName);
      
      var isForbidden = ProfilerLauncher.ExcludeExecutables.Any(exe => exe.Equals(incomingExecutable, StringComparison.OrdinalIgnoreCase));
      
      if (isForbidden)
      {
        return MeasureRemoteController.Acceptance.Forbidden;
      }
      return MeasureRemoteController.Acceptance.Accept;
    }

    public void RegisterProfilingInstance(IMeasureProfilingInstance instance)
    {
      if (!myInstance.HasValue)
        return;

      // Must come after Apply, which creates the service; Start releases commands waiting on the
      // started event.
      myDotCoverWcfService.Start(instance);

      // Prints the shared prefix followed by the quoted id, for example "…commands: 'abc'".
      myMessageWriter.WriteStatusMessage(Status.Normal, "{0}: '{1}'", InstanceStartedMessagePrefix, myInstance.Value);
    }

    public bool HasValue => myInstance.HasValue;

    public string Value => myInstance.Value;

    public string Name => myInstance.Name;
  }
}
