/*
 * Choices of default working directory for the target process: the target executable's directory
 * or the startup directory.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Cover.Standalone
{
  internal enum DefaultTargetWorkingDirectory
  {
    TargetExecutable, 
    Startup, 
  }
}
