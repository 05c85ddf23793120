/*
 * Shell component that replaces SubclassStatusBar; it returns a zero window handle, so no
 * status-bar window is offered for subclassing.
 */
using JetBrains.Application;
using JetBrains.ComponentModel;
using JetBrains.UI.Application;
using System;

namespace JetBrains.dotCover.ConsoleRunner.Shell.OverridenComponents
{
  [ShellComponent((ProgramConfigurations)9)]
  public class DummySubclassStatusBar : SubclassStatusBar
  {
    protected override IntPtr GetHwndToSubclass()
    {
      return IntPtr.Zero;
    }
  }
}
