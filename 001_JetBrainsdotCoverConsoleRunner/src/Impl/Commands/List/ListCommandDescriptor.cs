/*
 * Registers the list command as "list" or "l" and fills ListParams with an XML parser and a bag
 * parser. PrepareCommandWithGivenParams validates the parsed values and only then creates a
 * ListCommand.
 */
using System.IO;
using System.Linq;
using JetBrains.dotCover.ConsoleRunner.Commands;
using JetBrains.dotCover.ConsoleRunner.Impl.Parameters;
using JetBrains.dotCover.ConsoleRunner.Parameters;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.List
{
  internal class ListCommandDescriptor : ParamsBasedCommandDescriptor<ListParams>
  {
    public static readonly ICommandDescriptor Instance = new ListCommandDescriptor();

    private ListCommandDescriptor()
      : base("list", "l", new HelpResource("ListCommandHelp.txt"),
             new IParametersParser<ListParams>[]
             {
               new ListParamsXmlParser(), new ListParamsBagParser()
             })
    {}

    protected override string XmlArgumentName
    {
      get { return ListParamsXmlParser.ListXmlArgumentName; }
    }

    protected override ListParams CreateParams()
    {
      return new ListParams();
    }

    protected override IValidatedCommand PrepareCommandWithGivenParams(ICommandExecutionContext context, ListParams parameters)
    {
      // At least one source and a non-empty output path are required. The output may be a new file
      // but not an existing directory, because ListCommand opens it as a file.
      if (parameters.Source == null || parameters.Source.Count == 0)
        throw new ValidationException("List source is not specified");
      if (string.IsNullOrEmpty(parameters.Output.Value))
        throw new ValidationException("List output is not specified");
      if (Directory.Exists(parameters.Output.Value))
        throw new ValidationException("Value specified as list output is a directory. File name expected.");
      // The Select is lazy, so the source values are read when ListCommand enumerates them during
      // Execute.
      return new ListCommand(parameters.Source.Select(param => param.Value), parameters.Output.Value);
    }
  }
}
