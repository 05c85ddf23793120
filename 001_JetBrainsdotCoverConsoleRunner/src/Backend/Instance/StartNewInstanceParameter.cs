/*
 * Handles the start-instance option by relaunching the same executable as a separate process that
 * serves the given instance id. The child gets the current command line, with the start-instance
 * and timeout options replaced by the instance option, and the current working directory.
 * TryStartInstance waits up to the start timeout, 20 seconds by default, and turns an early exit
 * of the child into an error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using JetBrains.dotCover.ConsoleRunner.Backend.Commands;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Standard;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Instance
{
  internal class StartNewInstanceParameter : StringParameter
  {
    public static readonly IEnumerable<string> StartInstanceParameterNames = new[] {"StartInstance"};
    public static readonly IEnumerable<string> TimeoutParameterNames = new[] { "StartInstanceTimeout" };

    private readonly CommandExecutionContext myContext;
    private readonly SecondsParameter myTimeout;
    private readonly TimeSpan myDefaultStartTimeout = TimeSpan.FromSeconds(20);

    public StartNewInstanceParameter(CommandExecutionContext context, IParametersBag bag)
      : base(bag, StartInstanceParameterNames.AsArray())
    {
      myContext = context;
      myTimeout = new SecondsParameter(bag, TimeoutParameterNames.AsArray());

      // The id is validated as soon as the option is read, so a bad value fails during parameter
      // parsing.
      if(HasValue)
        InstanceParameter.ValidateInstanceValue(Value);
    }
    private Process CreateProcessForStartInstance()
    {
      // The first argument of this process's own command line is used as the executable;
      // StartInstanceCommandLineProcessor rewrites the rest.
      var firstArgumentResult = CommandLineUtil.ParseFirstArgument(Environment.CommandLine);
      if (firstArgumentResult is null)
        throw new Exception("Can't parse command line");
      var executable = firstArgumentResult.FirstArgument;
      var arguments = StartInstanceCommandLineProcessor.PrepareArguments(firstArgumentResult.AnotherArguments, Value);

      return new Process
      {
        StartInfo = new ProcessStartInfo(executable)
        {
          Arguments = arguments,
          WorkingDirectory = Directory.GetCurrentDirectory()
        }
      };
    }

    public bool TryStartInstance()
    {
      if (!HasValue) 
        return false;

      var process = CreateProcessForStartInstance();
      // The child's output is echoed through the message writer, and the shared ready prefix marks
      // a successful start.
      var coverageInstanceProcessLauncher = new CoverageInstanceProcessLauncher(process, StartInstanceParameter.InstanceStartedMessagePrefix,
        msg => myContext.MessageWriter.WriteDirectMessage(msg));

      myContext.MessageWriter.WriteDirectMessage("Starting instance with parameters '{0}':", process.StartInfo.Arguments);
      coverageInstanceProcessLauncher.StartProcess(myTimeout.GetValueSafe(myDefaultStartTimeout));

      // A non-null exit code means the child ended during start-up. Exit code 0 throws, because an
      // exited child serves no instance. A nonzero code such as 3 becomes this process's exit code
      // and is reported as an error.
      var exitCode = coverageInstanceProcessLauncher.ExitCode;
      if (exitCode != null)
      {
        if (exitCode == 0)
          throw new CommandExecutionException("Coverage instance exited prematurely");

        myContext.ExitCode = exitCode.Value;
        myContext.MessageWriter.WriteStatusMessage(Status.Error, $"Coverage instance exited with exit code: {exitCode.Value}");
      }

      // True means the option was handled, even when the child failed with a nonzero code.
      return true;
    }
  }
}
