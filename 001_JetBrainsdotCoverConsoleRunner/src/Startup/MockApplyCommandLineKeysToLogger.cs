/*
 * Environment component derived from ApplyCommandLineKeysToLogger that passes null to its base
 * constructor.
 */
using JetBrains.Application.Environment;
using JetBrains.Application.Settings;
using JetBrains.Application.Shell;

namespace JetBrains.dotCover.ConsoleRunner.Startup
{
  [EnvironmentComponent]
  internal class MockApplyCommandLineKeysToLogger : ApplyCommandLineKeysToLogger
  {
    public MockApplyCommandLineKeysToLogger() : base(null)
    {
    }
  }
}
