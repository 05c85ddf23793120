/*
 * A boolean flag under "ReturnTargetExitCode". It passes no default, so the default is
 * BoolParameter's own. It decides whether a nonzero target exit code becomes the runner's exit
 * code.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Cover.Argument
{
    using Backend.Parameters.Bag;
    using JetBrains.Annotations;
    using Standard;

    internal class ReturnTargetExitCodeParameter : BoolParameter
    {
        public ReturnTargetExitCodeParameter([NotNull] IParametersBag bag)
            : base(bag, paramKeys: "ReturnTargetExitCode")
        {
        }
    }
}
