/*
 * Registers a TestUpdatesXsltService subclass as a shell component, marked for the
 * IUIInteractiveZone zone. It adds no behaviour of its own.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.Communication;
using JetBrains.Application.IO;
using JetBrains.Application.UI.Components;
using JetBrains.DataFlow;
using JetBrains.Threading;
using JetBrains.UI.Components.History;
using JetBrains.UI.ContentExplorer;
using JetBrains.UI.Icons;
using JetBrains.UI.MainMenu.MainWindowHelpMenu;
using JetBrains.UI.MessageBox;
using JetBrains.UI.SrcView.Updates;
using JetBrains.UI.Updates;
using JetBrains.Application.Update;
using JetBrains.UI.XmlEditor;
using JetBrains.Util;
using System;

namespace JetBrains.dotCover.ConsoleRunner.Components
{
  [ShellComponent]
  [ZoneMarker(typeof(IUIInteractiveZone))]
  /// <summary>
  /// Adopted version of TestUpdatesXsltService, to use in Console Runner.
  /// </summary>
  internal class MockTestUpdatesXsltService : TestUpdatesXsltService
  {
    /// <summary>
    /// All six base constructor arguments are null. The subclass supplies none of those
    /// dependencies.
    /// </summary>
    public MockTestUpdatesXsltService()
      : base(null, null, null, null, null, null)
    {
    }
  }
}
