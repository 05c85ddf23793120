/*
 * Creates JSON report commands without using the context or bag, and declares support for per-test
 * information.
 */
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Report
{
  internal class JsonReportCommandFactory : ISpecificReportCommandFactory
  {
    public bool SupportIncludePerTestInfo => true;

    public ISpecificReportCommand Create(CommandExecutionContext context, IParametersBag bag)
    {
      return new JsonReportCommand();
    }
  }
}
