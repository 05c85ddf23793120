/*
 * Registers an environment component that replaces the command-line logger setup with one built
 * from a null product command line.
 */
using JetBrains.Application.Environment;
using JetBrains.Application.Hosting;
using JetBrains.Application.Shell;

namespace JetBrains.dotCover.RemoteCoverageServer.Startup
{
  [EnvironmentComponent]
  internal class MockApplyCommandLineKeysToLogger : ApplyCommandLineKeysToLogger
  {
    public MockApplyCommandLineKeysToLogger() : base((IProductCommandLine) null)
    {
    }
  }
}
