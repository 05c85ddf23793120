/*
 * Four kinds of parameter value: regular, path, path with wildcards, arguments.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  public enum ParameterType
  {
    Regular,
    Path,
    PathWithWildcards,
    Arguments,
  }
}
