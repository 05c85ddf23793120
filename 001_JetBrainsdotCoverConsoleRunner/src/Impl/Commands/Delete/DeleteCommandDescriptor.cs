/*
 * Registers the "delete" command with short name "d", its help text and parsers, and builds a
 * DeleteCommand from the parsed sources.
 */
using System.Linq;
using JetBrains.dotCover.ConsoleRunner.Commands;


namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands.Delete
{
  internal class DeleteCommandDescriptor : ParamsBasedCommandDescriptor<DeleteParams>
  {
    public static readonly ICommandDescriptor Instance = new DeleteCommandDescriptor();

    DeleteCommandDescriptor() : base("delete", "d", new HelpResource("DeleteCommandHelp.txt"),
                                     new DeleteParamsXmlParser(), new DeleteParamsBagParser()) {}

    #region overrides of CommandDescriptor

    protected override string XmlArgumentName
    {
      get { return "DeleteXml"; }
    }

    #endregion

    #region Overrides of ParamsBasedCommandDescriptor<DeleteParams>

    protected override DeleteParams CreateParams()
    {
      return new DeleteParams();
    }

    protected override IValidatedCommand PrepareCommandWithGivenParams(ICommandExecutionContext context,
                                                                       DeleteParams parameters)
    {
      // At least one source is required.
      if (parameters.Source==null || parameters.Source.Count == 0)
      {
        throw new ValidationException("Delete source is not specified");
      }
      // Select is lazy, so the source values are read only when DeleteCommand enumerates them in
      // Execute.
      return new DeleteCommand(parameters.Source.Select(param => param.Value));
    }

    #endregion
  }
}
