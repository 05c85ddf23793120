/*
 * Registers, as a shell component, an action manager that adds no fields or overrides to the base
 * ActionManager.
 */
using JetBrains.Application;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.ActionsRevised.Loader;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionsRevised.Menu.Runtime;
using JetBrains.Application.UI.ActionsRevised.Menu.Standard;
using JetBrains.Application.UI.ActionsRevised.Updaters;
using JetBrains.Application.UI.ActionsRevised.Handlers;
using JetBrains.Application.UI.ActionsRevised.Shortcuts;
using JetBrains.Application.Threading;
using JetBrains.UI.Icons;

namespace JetBrains.dotCover.ConsoleRunner.Components
{
  [ShellComponent]
  internal class MockActionManager : Application.UI.Actions.ActionManager.ActionManager
  {
    /// <summary>
    /// Each dependency is passed unchanged to the base constructor, so all behaviour is the base
    /// class's.
    /// </summary>
    public MockActionManager(DataContexts dataContexts, IActionDefs defs,
      IActionHandlers handlers, IActionShortcuts shortcuts, IShellLocks locks)
      : base(dataContexts, defs, handlers, shortcuts, locks)
    {
    }
  }
}
