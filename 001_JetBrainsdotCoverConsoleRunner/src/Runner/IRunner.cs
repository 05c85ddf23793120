/*
 * Declares one operation per console command. Each takes its deserialized parameter object and an
 * optional logger and returns whether it succeeded.
 */
using JetBrains.Annotations;
using JetBrains.dotCover.ConsoleRunner.Params;
using JetBrains.dotCover.ConsoleRunner.Logger;

namespace JetBrains.dotCover.ConsoleRunner.Runner
{
  public interface IRunner
  {
    /// <summary>
    /// The logger is marked CanBeNull, so implementations must handle a missing one.
    /// </summary>
    bool Cover([NotNull] CoverageParams parameters, [CanBeNull] ILogger logger);
    bool Merge([NotNull] MergeParams parameters, [CanBeNull] ILogger logger);
    bool Report([NotNull] ReportParams parameters, [CanBeNull] ILogger logger);
    bool List([NotNull] ListParams parameters, [CanBeNull] ILogger logger);
    bool Delete([NotNull] DeleteParams parameters, [CanBeNull] ILogger logger);
    bool Analyse([NotNull] AnalyseParams parameters, [CanBeNull] ILogger logger);
  }
}
