/*
 * Configures coverage of a user-specified target executable. The constructor reads every parameter
 * from the bag up front: target arguments, working directory, return-exit-code, inherit-console
 * and process filters. It then detects whether the target is a known executable and, if so, picks
 * the applicable filters providers and at most one coverage controller. ApplyParameters later
 * passes these values, with arguments the controller may have patched, to the Mono, Unity or plain
 * standalone argument of the configuration. During profiling, OnCoreConnecting lets providers
 * decline processes and lets checkers report an unsupported process once. OnProfilingFinished maps
 * a non-zero target exit code to the runner's exit code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JetBrains.dotCover.ClientCore.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.ConsoleRunner.CommandLineParser;
using JetBrains.dotCover.Workspace.Contract.Filtering;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.ProfilingInstance;
using JetBrains.Annotations;
using JetBrains.Util;
using JetBrains.Util.Extension;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal class StandaloneArgumentProcessorBase : IProfilerArgumentProcessor, ICoverageConfigurationParametersProcessor
  {
    [NotNull] private readonly CommandExecutionContext myContext;
    [NotNull] private readonly IParameter<bool> myReturnTargetExitCode;
    [NotNull] private readonly IParameter<bool> myInheritConsole;
    [NotNull] private readonly IParameter<ProcessFilterSet> myProcessFilters;

    [NotNull] private readonly FileSystemPath myTargetExecutableValue;
    [NotNull] private readonly string myTargetArgumentsValue;
    [NotNull] private readonly FileSystemPath myTargetWorkingDirValue;
    [CanBeNull] private readonly KnownTargetExecutable myKnownTargetExecutable;

    [NotNull] private readonly IReadOnlyCollection<IProfileeProcessChecker> myProfileeProcessCheckers;
    [NotNull] private readonly ITargetExecutableSpecificFiltersProvider[] myFiltersProviders;
    [CanBeNull] private readonly ITargetExecutableSpecificCoverageController myCoverageController;

    /// <summary>
    /// Set at the first unsupported process so its error is reported only once; read and written
    /// under lock(this).
    /// </summary>
    private bool myUnsupportedProfileeProcessDetected;

    public StandaloneArgumentProcessorBase(
      [NotNull] CommandExecutionContext context, [NotNull] IParametersBag bag,
      [NotNull] FileSystemPath targetExecutable, DefaultTargetWorkingDirectory defaultTargetWorkingDirType,
      [CanBeNull] FileSystemPath tempDir, bool collectPerTest)
    {
      myContext = context;
      myTargetExecutableValue = targetExecutable;
      myReturnTargetExitCode = new BoolParameter(bag, ParameterNames.ReturnTargetExitCode);
      myInheritConsole = new BoolParameter(bag, ParameterNames.InheritConsole);
      myProcessFilters = new ProcessFiltersParameter(bag);

      // Path conversion of target arguments is on unless the user turns it off with either
      // spelling of the option.
      bool analyzeTargetArguments =
        new BoolParameter(bag, ParameterNames.AnalyzeTargetArguments, ParameterNames.AnalyseTargetArguments)
          .GetValueSafe(defaultValue: true);
      var targetArguments = new TargetArgumentsParameter(
        bag, analyzeTargetArguments, context.PathConverter, ParameterNames.TargetArguments, ParameterNames.Arguments);
      // An explicit target-arguments option wins; otherwise the command line's additional
      // arguments are quoted and joined into one string.
      myTargetArgumentsValue = targetArguments.HasValue
        ? targetArguments.Value!
        : AdditionalArgumentsToTargetArgumentsString(context.CommandLine, analyzeTargetArguments, context.PathConverter);

      var targetWorkingDir = new PathParameter(
        bag, context.PathConverter,
        ParameterNames.TargetWorkingDir, ParameterNames.WorkingDir, ParameterNames.WorkDir);
      // Only a user-given directory is checked for existence; the default chosen below is used
      // without a check.
      if (targetWorkingDir.HasValue)
      {
        targetWorkingDir.ValidateDirectoryExists();
      }

      // With TargetExecutable the target runs from its own folder; any other choice uses the directory
      // the runner was started from.
      var defaultWorkingDir = defaultTargetWorkingDirType == DefaultTargetWorkingDirectory.TargetExecutable
        ? myTargetExecutableValue.Directory
        : context.StartupDirectory;
      myTargetWorkingDirValue = targetWorkingDir.GetValueSafe(defaultWorkingDir);

      myProfileeProcessCheckers = context.ComponentContainer.GetComponents<IProfileeProcessChecker>();

      myKnownTargetExecutable = KnownTargetExecutableDetector.TryGetKnownTargetExecutable(
        myTargetExecutableValue, myTargetArgumentsValue);

      // An unknown target gets no extra filters and no controller, which also rules out per-test
      // coverage below.
      if (myKnownTargetExecutable == null)
      {
        myCoverageController = null;
        myFiltersProviders = EmptyArray<ITargetExecutableSpecificFiltersProvider>.Instance;
      }
      else
      {
        context.MessageWriter.WriteInternalMessage(
          "Known target executable: {0} ({1})", myKnownTargetExecutable, myTargetExecutableValue);

        var filtersProviders = context.ComponentContainer
          .GetComponents<ITargetExecutableSpecificFiltersProvider>();
        myFiltersProviders = filtersProviders
          .Where(provider => provider.IsApplicable(myKnownTargetExecutable!))
          .ToArray();

        // Only the first applicable factory is used; if none applies, the controller stays null.
        var coverageControllerFactory = context.ComponentContainer
          .GetComponents<ITargetExecutableSpecificCoverageControllerFactory>()
          .FirstOrDefault(factory => factory.IsApplicable(
            myTargetExecutableValue, myKnownTargetExecutable, context.MessageWriter));
        myCoverageController = coverageControllerFactory?.TryCreate(
          context.ConsoleRunnerLifetime,
          bag,
          myTargetExecutableValue, myKnownTargetExecutable, myTargetArgumentsValue, myTargetWorkingDirValue, tempDir,
          context.MessageWriter, collectPerTest);
      }

      // Per-test data needs a controller, so this check runs after both branches have had their
      // chance to create one.
      if (myCoverageController is null && collectPerTest)
      {
        throw new ValidationException(
          $"The {myTargetExecutableValue} does not support per-test coverage info. " +
          $"To collect the info, run coverage analysis for dotnet test, dotnet vstest, or vstest.console.exe target executables.");
      }
    }

    /// <summary>
    /// Exclude filters are collected from every applicable provider in order; for an unknown target
    /// the list is empty.
    /// </summary>
    public IEnumerable<CoverageFilter> GetDefaultCoverageFilters()
    {
      var filters = new List<CoverageFilter>();
      foreach (var provider in myFiltersProviders)
      {
        filters.AddRange(provider.GetExcludeCoverageFilters());
      }

      return filters;
    }

    public IEnumerable<AttributeFilter> GetDefaultAttributeFilters()
    {
      return EmptyList<AttributeFilter>.Instance;
    }

    public void OnCoreConnecting([NotNull] ProfileeProcessInfo profileeProcessInfo, out bool shouldDecline)
    {
      // On macOS and Linux the command line is looked up by pid and may come back empty.
      var commandLine = GetProcessCommandLine(profileeProcessInfo);

      // A single provider is enough to decline the process, and a declined process skips the
      // support checks below.
      shouldDecline = myFiltersProviders.Any(
        provider => provider.ShouldExcludeProcess(profileeProcessInfo.Executable, commandLine));
      if (shouldDecline)
      {
        myContext.MessageWriter.WriteInternalMessage(
          "Profilee process declined (pid={0}): {1} ({2})",
          profileeProcessInfo.ProcessId, profileeProcessInfo.Executable, commandLine);
        return;
      }
      myContext.MessageWriter.WriteInternalMessage(
        "Profilee process accepted (pid={0}): {1} ({2})",
        profileeProcessInfo.ProcessId, profileeProcessInfo.Executable, commandLine);

      // The lock keeps the flag test and set together, so the error is written at most once across
      // calls.
      lock (this)
      {
        if (myUnsupportedProfileeProcessDetected)
          return;

        string? unsupportedProcessMessage = null;
        // All stops at the first checker that returns false, so unsupportedProcessMessage then
        // holds that checker's message. When every checker passes, the process counts as supported
        // and nothing is reported.
        if (myProfileeProcessCheckers.All(checker => checker.IsSupportedTargetExecutableForProcess(
          profileeProcessInfo.Executable, commandLine, myTargetExecutableValue.Name, myKnownTargetExecutable,
          out unsupportedProcessMessage)))
          return;

        myUnsupportedProfileeProcessDetected = true;
        myContext.MessageWriter.WriteStatusMessage(Status.Error, unsupportedProcessMessage!);
      }
    }

    public void OnProfilingFinished([NotNull] ExitCodeGetter exitCodeGetter)
    {
      // This waits without limit for the exit code; a missing code or zero is not reported.
      var exitCode = exitCodeGetter(Timeout.InfiniteTimeSpan);
      if (!exitCode.HasValue || exitCode.Value == 0)
      {
        return;
      }

      myContext.MessageWriter.WriteStatusMessage(Status.Warning, "Analyzed application exited with code '{0}'", exitCode);
      // With return-target-exit-code on, a target exit code of 3 becomes the runner's exit code 3;
      // otherwise the fixed code for a non-zero target exit is used.
      myContext.ExitCode = myReturnTargetExitCode.GetValueSafe(defaultValue: false)
        ? exitCode.Value
        : ExitCodes.NonZeroExitCodeInApplicationBeingAnalyzed;
    }

    /// <summary>
    /// Profiler control is forbidden only when a controller exists and does not support custom
    /// control kinds.
    /// </summary>
    public ProfilerControlMode ProfilerControlMode =>
      myCoverageController is { } && !myCoverageController.SupportsCustomControlKinds()
        ? ProfilerControlMode.ControlForbidden
        : ProfilerControlMode.Any;

    public bool SupportsNativeImages(out string? explanationText)
    {
      explanationText = null;
      // Without a controller, native images are supported; otherwise the controller decides and
      // may supply the explanation.
      return myCoverageController is null || myCoverageController.SupportsNativeImages(out explanationText);
    }

    public void ApplyParameters([NotNull] ICoverageConfiguration configuration)
    {
      string targetExecutable = myTargetExecutableValue.FullPath;
      // Console output is intercepted unless inherit-console is on, and it is on by default.
      bool interceptConsoleOutput = !myInheritConsole.GetValueSafe(defaultValue: true);
      var processFilters = myProcessFilters.GetValueSafe();

      string targetArgumentsPatched;
      // A controller supplies its possibly rewritten target arguments and applies its own settings
      // before the target argument is set.
      if (!(myCoverageController is null))
      {
        targetArgumentsPatched = myCoverageController.PatchedTargetArguments;
        myCoverageController.ApplyParameters(configuration);
      }
      else
      {
        targetArgumentsPatched = myTargetArgumentsValue;
      }

      if (myKnownTargetExecutable == KnownTargetExecutable.Mono)
      {
        configuration.SetMonoArgument(
          targetExecutable, targetArgumentsPatched, myTargetWorkingDirValue.FullPath,
          interceptConsoleOutput, processFilters);
      }
      else if (myKnownTargetExecutable == KnownTargetExecutable.UnityEditor)
      {
        configuration.SetUnityArgument(targetExecutable, targetArgumentsPatched, processFilters);
      }
      else
      {
        // Any other target, known or not, goes through the standalone argument. The CLR engine is
        // chosen by the host OS: CLR2Or4Process on Windows and CoreClr elsewhere.
        configuration.SetStandaloneArgument(
          targetExecutable, targetArgumentsPatched, myTargetWorkingDirValue.FullPath,
          interceptConsoleOutput, processFilters,
          PlatformUtil.IsRunningUnderWindows ? ClrEngine.CLR2Or4Process : ClrEngine.CoreClr);
      }
    }

    private static string AdditionalArgumentsToTargetArgumentsString(
      IParsedCommandLine commandLine, bool analyzeTargetArguments, PathConverter pathConverter)
    {
      if (commandLine.AdditionalArguments.IsNullOrEmpty())
      {
        return string.Empty;
      }

      // With analysis on, each argument gets path conversion, treated as coming from the command
      // line.
      var arguments = analyzeTargetArguments
        ? commandLine.AdditionalArguments.Select(
          a => pathConverter.ConvertPathInSingleTargetArgument(a, ParameterOrigin.CommandLine))
        : commandLine.AdditionalArguments;

      // Arguments are quoted where needed and joined by single spaces, so an argument containing a
      // space stays one argument for the target.
      return StringUtil.Join(arguments.Select(CommandLineUtil.QuoteIfNeeded), " ");
    }

    [NotNull]
    private static string GetProcessCommandLine([NotNull] ProfileeProcessInfo profileeProcessInfo)
    {
      // On Windows the process info already carries the command line; macOS and Linux look it up
      // by pid, and any other platform fails the command.
      switch (PlatformUtil.RuntimePlatform)
      {
        case PlatformUtil.Platform.Windows: return profileeProcessInfo.CommandLine;

        case PlatformUtil.Platform.MacOsX:
          return MacOsProcessInfoHelper.TryGetProcessCommandLineByPid(profileeProcessInfo.ProcessId) ?? string.Empty;

        case PlatformUtil.Platform.Linux:
          return LinuxProcessInfoHelper.TryGetProcessCommandLineByPid(profileeProcessInfo.ProcessId) ?? string.Empty;

        default:
          throw new CommandExecutionException($"Unsupported platform: {PlatformUtil.RuntimePlatform}");
      }
    }
  }
}
