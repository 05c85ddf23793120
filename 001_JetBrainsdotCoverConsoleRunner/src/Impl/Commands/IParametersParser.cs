/*
 * Copies values from a parameters bag into a command's typed parameter object.
 */
using JetBrains.dotCover.ConsoleRunner.Parameters;
using JetBrains.Annotations;

namespace JetBrains.dotCover.ConsoleRunner.Impl.Commands
{
  internal interface IParametersParser<in TParams>
  {
    void Parse([NotNull] IParametersBag bag, [NotNull] TParams parameters);
  }
}
