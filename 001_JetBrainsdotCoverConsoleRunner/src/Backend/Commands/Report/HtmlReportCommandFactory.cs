/*
 * Creates HTML report commands from the context and parameter bag, and declares that per-test
 * information is not supported for this format.
 */
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Report
{
  internal class HtmlReportCommandFactory : ISpecificReportCommandFactory
  {
    public bool SupportIncludePerTestInfo => false;

    public ISpecificReportCommand Create(CommandExecutionContext context, IParametersBag bag)
    {
      return new HtmlReportCommand(context, bag);
    }
  }
}
