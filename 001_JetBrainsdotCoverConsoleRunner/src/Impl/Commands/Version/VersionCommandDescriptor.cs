/*
 * Describes the version command, reachable as version or v, as one shared instance behind a
 * private constructor. A single positional argument is taken as the output file. Preparing the
 * command fails with a validation error when that file is missing or empty.
 */
using System;
using JetBrains.dotCover.ConsoleRunner.Commands;
using JetBrains.dotCover.ConsoleRunner.Parameters;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Version
{
  internal class VersionCommandDescriptor : BaseCommandDescriptor
  {
    private VersionCommandDescriptor()
      : base("version", "v", new HelpResource("VersionCommandHelp.txt"))
    {
    }

    public const string OutputFileArgumentName = "OutputFile";

    public static readonly ICommandDescriptor Instance = new VersionCommandDescriptor();

    public override bool AcceptsSimplifiedArguments(int argumentsNumber)
    {
      return argumentsNumber == 1;
    }

    public override string[] GetSimplifiedArgumentNames(int argumentsNumber)
    {
      // Any count other than one is rejected with an ArgumentException, so callers should check
      // AcceptsSimplifiedArguments first.
      if (!AcceptsSimplifiedArguments(argumentsNumber))
        throw new ArgumentException("Specified arguments number is not supported").AddData("Command name", () => Name).AddData("Arguments number", () => argumentsNumber);

      return new[] { OutputFileArgumentName };
    }

    public override IValidatedCommand PrepareCommand(ICommandExecutionContext context)
    {
      var outputFile = context.ParametersBag.GetValueOrNull(OutputFileArgumentName);
      if (string.IsNullOrEmpty(outputFile))
        throw new ValidationException("Version output file is not specified");

      return new VersionCommand(outputFile);
    }
  }
}
