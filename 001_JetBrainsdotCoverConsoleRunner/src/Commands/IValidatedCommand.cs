/*
 * A command whose parameters have already been checked; Execute performs it.
 */
namespace JetBrains.dotCover.ConsoleRunner.Commands
{
  public interface IValidatedCommand
  {
    void Execute();
  }
}
