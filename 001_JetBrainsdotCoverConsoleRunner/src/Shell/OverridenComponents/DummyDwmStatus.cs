/*
 * Shell component that replaces DwmStatus for the configurations flagged here, constructed with
 * true passed to the base.
 */
using JetBrains.Application;
using JetBrains.ComponentModel;
using JetBrains.UI.Avalon.Interop;

namespace JetBrains.dotCover.ConsoleRunner.Shell.OverridenComponents
{
  [ShellComponent((ProgramConfigurations)9)]
  public class DummyDwmStatus : DwmStatus
  {
    public DummyDwmStatus()
      : base(true)
    {
    }
  }
}
