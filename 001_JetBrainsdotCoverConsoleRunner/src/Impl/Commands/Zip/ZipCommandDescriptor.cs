/*
 * Describes the zip command, reachable as zip or z, as one shared instance. Its parameters come
 * from an XML file named under ZipXml and from plain bag keys, through the two parsers passed to
 * the base class.
 */
using JetBrains.dotCover.ConsoleRunner.Commands;
using JetBrains.dotCover.ConsoleRunner.Parameters;
using System.IO;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Zip
{
  internal class ZipCommandDescriptor : ParamsBasedCommandDescriptor<ZipParams>
  {
    private ZipCommandDescriptor() : base("zip", "z",
      new HelpResource("ZipCommandHelp.txt"),
      new ZipParamsXmlParser(),
      new ZipParamsBagParser())
    {
    }

    public static readonly ICommandDescriptor Instance = new ZipCommandDescriptor();

    protected override string XmlArgumentName
    {
      get { return ZipParamsXmlParser.ZipXmlArgumentName; }
    }

    protected override ZipParams CreateParams()
    {
      return new ZipParams();
    }

    protected override IValidatedCommand PrepareCommandWithGivenParams(ICommandExecutionContext context, ZipParams parameters)
    {
      if (string.IsNullOrEmpty(parameters.Source.Value))
        throw new ValidationException("Zip source is not specified");
      if (string.IsNullOrEmpty(parameters.Output.Value))
        throw new ValidationException("Zip output is not specified");
      // The output must name a file: an empty value or an existing directory is rejected before
      // any command is built.
      if (Directory.Exists(parameters.Output.Value))
        throw new ValidationException("Value specified as zip output is a directory. File name expected.");
      return new ZipCommand(context, parameters);
    }
  }
}
