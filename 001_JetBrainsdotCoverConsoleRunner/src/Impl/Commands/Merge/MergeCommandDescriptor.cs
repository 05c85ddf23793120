/*
 * Registers the merge command as "merge" or "m" and fills MergeParams with XML and bag parsers.
 * Validation checks the sources, the output and the temp directory, replaces a null temp directory
 * with an empty string, and turns the merge type text into a MergeType value before creating a
 * MergeCommand.
 */
using System;
using System.IO;
using System.Linq;
using JetBrains.dotCover.ConsoleRunner.Commands;
using JetBrains.dotCover.ConsoleRunner.Impl.Parameters;
using JetBrains.dotCover.ConsoleRunner.Parameters;
using JetBrains.Profiler.Snapshot.Coverage.Interface;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Merge
{
  internal class MergeCommandDescriptor : ParamsBasedCommandDescriptor<MergeParams>
  {
    public static readonly ICommandDescriptor Instance = new MergeCommandDescriptor();

    private MergeCommandDescriptor()
      : base("merge", "m", new HelpResource("MergeCommandHelp.txt"), 
             new IParametersParser<MergeParams>[]
             {
               new MergeParamsXmlParser(), new MergeParamsBagParser()
             })
    {}

    protected override string XmlArgumentName
    {
      get { return MergeParamsXmlParser.MergeXmlArgumentName; }
    }

    protected override MergeParams CreateParams()
    {
      return new MergeParams();
    }

    protected override IValidatedCommand PrepareCommandWithGivenParams(ICommandExecutionContext context, MergeParams parameters)
    {
      if (parameters.Source == null || parameters.Source.Count == 0)
        throw new ValidationException("Merge source is not specified");
      if (string.IsNullOrEmpty(parameters.Output.Value))
        throw new ValidationException("Merge output is not specified");
      // The output must name a file. An existing directory at that path is rejected, while a file
      // that does not exist yet is accepted.
      if (Directory.Exists(parameters.Output.Value))
        throw new ValidationException("Value specified as merge output is a directory. File name expected.");
      // A temp directory is optional, but when one is given it must already exist, because nothing
      // here creates it.
      if (!string.IsNullOrEmpty(parameters.TempDir.Value) && !Directory.Exists(parameters.TempDir.Value))
        throw new ValidationException("Specified temp directory doesn't exist");

      // Null becomes an empty string here, so MergeCommand gets an empty temp path rather than
      // null.
      if (parameters.TempDir.Value == null)
        parameters.TempDir.SetValue(String.Empty, "descr");

      MergeType mergeType;
      try
      {
        // The parse ignores case, so "ordinary" matches MergeType.Ordinary. An unknown name makes
        // Enum.Parse throw, and that error becomes a ValidationException carrying the parser's
        // message.
        mergeType = (MergeType)Enum.Parse(typeof(MergeType), parameters.MergeType.Value, true);
      }
      catch (Exception ex)
      {
        throw new ValidationException("Failed to parse merge type. " + ex.Message, ex);
      }
      return new MergeCommand(context,
                              parameters.Source.Select(param => param.Value),
                              parameters.Output.Value,
                              parameters.TempDir.Value, mergeType);
    }
  }
}
