/*
 * Shared base for cover command factories: each CoverCommand it creates receives the factory
 * itself as its IProfilerArgumentProcessorFactory, so a derived class decides how profiler
 * arguments are processed, and the command name chosen at invocation decides whether a report is
 * required.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.Util;
using static JetBrains.Util.PlatformUtil;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal abstract class CoverCommandFactoryBase : ConsoleCommandFactoryBase, IProfilerArgumentProcessorFactory
  {
    [NotNull] private readonly ISet<string> myAnalyzeAliases;

    [NotNull]
    public abstract IProfilerArgumentProcessor CreateProfilerArgumentProcessor([NotNull] CommandExecutionContext context,
      [NotNull] IParametersBag bag, [NotNull] FileSystemPath tempDir, bool collectPerTest);

    protected CoverCommandFactoryBase([NotNull] string name, [NotNull] string shortName, [NotNull] IHelpResource help,
      [NotNull] Platform[] supportedPlatforms, [NotNull] params string[] analyzeAliases)
      : base(name, shortName, help, true, supportedPlatforms, analyzeAliases)
    {
      // Kept as a set so CreateCommand can test the name the command was invoked with.
      myAnalyzeAliases = new JetHashSet<string>().AddRangeFluent(analyzeAliases);
    }

    public override IConsoleCommand CreateCommand(string commandName, CommandExecutionContext context, IParametersBag bag)
    {
      // A name listed among the analyze aliases makes the report required; any other name makes it
      // optional.
      bool reportIsOptional = !myAnalyzeAliases.Contains(commandName);
      return new CoverCommand(context, bag, this, reportIsOptional);
    }

    /// <summary>
    /// A helper for derived factories: it throws when per-test collection was requested, naming the
    /// given command in the message.
    /// </summary>
    protected static void AssertPerTestNotSupported(bool collectPerTest, [NotNull] string command)
    {
      if (collectPerTest)
        throw new CommandExecutionException(String.Concat("The ", command, " does not support the IncludePerTestInfo parameter"));
    }
  }
}
