/*
 * Subclasses UpdatesManager so that its initialization step does nothing. All constructor
 * dependencies pass straight through to the base class.
 */
using JetBrains.Application;
using JetBrains.Application.Communication;
using JetBrains.Application.Components;
using JetBrains.Application.Environment.Components;
using JetBrains.Application.Settings;
using JetBrains.DataFlow;
using JetBrains.Threading;
using JetBrains.UI.Updates;

namespace JetBrains.dotCover.ConsoleRunner.Components
{
  /// <summary>
  /// The ShellComponent attribute lets the component container build this class and supply its
  /// constructor arguments.
  /// </summary>
  [ShellComponent]
  internal class MockUpdatesManager : UpdatesManager
  {
    /// <summary>
    /// Forwards all eight dependencies to the base constructor in the same order and adds no state
    /// of its own.
    /// </summary>
    public MockUpdatesManager(Lifetime lifetime, IThreading threading, UpdatesLocalInfoManager updatesLocalInfoManager,
      IApplicationDescriptorUpdatesTmp applicationDescriptor, ProductSettingsLocation productSettingsLocation,
      ISettingsStore settingsStore, WebProxySettingsReader webProxySettingsReader, IApplicationHost product)
      : base(lifetime, threading, updatesLocalInfoManager, applicationDescriptor, productSettingsLocation, settingsStore,
        webProxySettingsReader, product)
    {
    }

    /// <summary>
    /// Empty override, so whatever the base class does in this step never runs for this type.
    /// </summary>
    protected override void Init(Lifetime lifetime, IApplicationDescriptorUpdatesTmp applicationDescriptor,
      ProductSettingsLocation settingsLocation, ISettingsStore settingsStore,
      WebProxySettingsReader webProxySettingsReader)
    {
      // noop
    }
  }
}
