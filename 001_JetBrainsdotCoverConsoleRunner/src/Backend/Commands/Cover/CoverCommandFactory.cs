/*
 * Defines four cover command factories. They differ in the names and help resource they hand the
 * base, and in the ArgumentParameter each passes to CoverCommand: StandaloneParameter,
 * EverythingParameter, IisParameter or ServiceParameter. Only the cover-everything variant also
 * supplies a ControlKindParameter. The remaining optional CoverCommand arguments are null in all
 * four.
 */
using JetBrains.dotCover.ConsoleRunner.Backend.Instance;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Cover.Argument;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Cover.ControlKind;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover
{
  internal class CoverCommandFactory : CoverCommandFactoryBase
  {
    public CoverCommandFactory()
      : base("cover", "c", new HelpResource("CoverCommandHelp.txt"))
    {
    }

    protected override CoverCommand CreateCoverCommand(
      CommandExecutionContext context, IParametersBag bag, ReportParameter report)
    {
      // Built from the context and parameter bag, with its four remaining arguments left null.
      ArgumentParameter argument = new StandaloneParameter(
        context, bag, null, null, null, null);

      return new CoverCommand(context, bag, argument, report, null, null, null, null, null);
    }
  }

  internal class CoverEverythingCommandFactory : CoverCommandFactoryBase
  {
    public CoverEverythingCommandFactory()
      : base("cover-everything", "ce", new HelpResource("CoverEverythingCommandHelp.txt"))
    {
    }

    protected override CoverCommand CreateCoverCommand(
      CommandExecutionContext context, IParametersBag bag, ReportParameter report)
    {
      // One StartInstanceParameter object is shared by the argument and the control-kind
      // parameter, so both work with the same instance.
      StartInstanceParameter instanceParameter = new StartInstanceParameter(
        context.ConsoleRunnerLifetime, context.MessageWriter, bag);

      ArgumentParameter argument = new EverythingParameter(bag, instanceParameter);
      ControlKindParameter controlKind = new ControlKindParameter(context, bag, instanceParameter, null);

      return new CoverCommand(context, bag, argument, report, null, null, controlKind, null, null);
    }
  }

  internal class CoverIisCommandFactory : CoverCommandFactoryBase
  {
    public CoverIisCommandFactory() : base("cover-iis", "iis", new HelpResource("CoverIisCommandHelp.txt"))
    {
    }

    protected override CoverCommand CreateCoverCommand(
      CommandExecutionContext context, IParametersBag bag, ReportParameter report)
    {
      // IisParameter takes no context or bag, unlike the other three arguments.
      ArgumentParameter argument = new IisParameter();

      return new CoverCommand(context, bag, argument, report, null, null, null, null, null);
    }
  }

  internal class CoverServiceCommandFactory : CoverCommandFactoryBase
  {
    public CoverServiceCommandFactory() : base("cover-service", "cs", new HelpResource("CoverServiceCommandHelp.txt"))
    {
    }

    protected override CoverCommand CreateCoverCommand(
      CommandExecutionContext context, IParametersBag bag, ReportParameter report)
    {
      // ServiceParameter is built from the context and bag, as the standalone argument is.
      ArgumentParameter argument = new ServiceParameter(context, bag);

      return new CoverCommand(context, bag, argument, report, null, null, null, null, null);
    }
  }
}
