/*
 * Registers, as an environment component, an ApplyCommandLineKeysToLogger subclass whose base
 * receives null.
 */
using JetBrains.Application.Environment;
using JetBrains.Application.Shell;

namespace JetBrains.dotCover.ConsoleRunner.Components
{
  [EnvironmentComponent]
  internal class MockApplyCommandLineKeysToLogger : ApplyCommandLineKeysToLogger
  {
    public MockApplyCommandLineKeysToLogger() : base(null)
    {
    }
  }
}
