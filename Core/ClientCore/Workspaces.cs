/*
 * Builds in-process workspaces and the containers behind them. EmbeddedWorkspaceFactory asks its
 * containers factory for a workspace container created over the shell container. It wraps that
 * container in an EmbeddedWorkspace, which puts itself into the container, and then hands the
 * workspace to the registry under the caller's lifetime. A workspace's snapshot container is
 * created later, over the workspace container, on the first read of SnapshotContainer.Value.
 * TransientWorkspace owns the lifetime its workspace is created with, and the progress tracker
 * keeps indicator bindings only while their lifetimes last.
 */
using System;
using System.Collections.Generic;
using JetBrains.Application.Progress;
using JetBrains.Application.Threading;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface;
using JetBrains.dotCover.ClientCore.Workspaces.Model.Interface.Embedded;
using JetBrains.dotCover.Shared.LightContainer;
using JetBrains.dotCover.Workspace;
using JetBrains.dotCover.Workspace.Contract;
using JetBrains.dotCover.Workspace.Contract.Infrastructure;
using JetBrains.dotCover.Workspace.ContainersFactory;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.ClientCore.Workspaces.Model.Interface.Embedded
{
  public interface IEmbeddedWorkspaceProductContextProvider
  {
    WorkspaceProductContext ProductContext { get; }
  }

  /// <summary>The provider a host without a product of its own gets.</summary>
  public class FakeEmbeddedWorkspaceProductContextProvider : IEmbeddedWorkspaceProductContextProvider
  {
    /// <summary>
    /// Every read gives the DotCover context, whatever the host is.
    /// </summary>
    public WorkspaceProductContext ProductContext => WorkspaceProductContext.DotCover;
  }
}

namespace JetBrains.dotCover.ClientCore.Workspaces.Model.Interface
{
  /// <summary>The workspaces alive in this process.</summary>
  public interface IWorkspacesRegistry
  {
    void Register(Lifetime lifetime, IWorkspace workspace);
  }

  /// <summary>Nothing in the console runner asks for its workspaces, so none are kept.</summary>
  public class WorkspacesRegistry : IWorkspacesRegistry
  {
    /// <summary>
    /// The lifetime is not used either, so nothing happens when it terminates.
    /// </summary>
    public void Register(Lifetime lifetime, IWorkspace workspace) { }
  }
}

namespace JetBrains.dotCover.Workspace.ContainersFactory
{
  /// <summary>Makes the container of a workspace and, in it, the container of its snapshot.</summary>
  public interface IWorkspaceContainersFactory
  {
    LightContainer CreateWorkspaceContainer(LightContainer shellContainer, Lifetime lifetime);
    LightContainer CreateSnapshotContainer(LightContainer workspaceContainer);
  }
}

namespace JetBrains.dotCover.Workspace.SimpleContainer
{
  /// <summary>
  /// Fills each new container through the methods a host overrides: either one method per
  /// container, or one for the workspace's host side and one for its client side.
  /// </summary>
  public abstract class SimpleWorkspaceContainersFactoryBase : IWorkspaceContainersFactory
  {
    public LightContainer CreateWorkspaceContainer(LightContainer shellContainer, Lifetime lifetime)
    {
      // The new container is created over the shell container that is passed in.
      var container = new LightContainer(shellContainer);
      // The lifetime goes in before the overridable steps, so it is already in the container when
      // they add their components.
      container.AddComponent(lifetime);
      // All three steps do nothing by default, so a subclass may override the single method, the
      // host and client pair, or both; they run in this order.
      AddWorkspaceComponents(container);
      AddHostWorkspaceComponents(container);
      AddClientWorkspaceComponents(container);
      return container;
    }

    public LightContainer CreateSnapshotContainer(LightContainer workspaceContainer)
    {
      // Same three-step order as the workspace container, over the given workspace container, but
      // no lifetime is added here.
      var container = new LightContainer(workspaceContainer);
      AddSnapshotComponents(container);
      AddHostSnapshotComponents(container);
      AddClientSnapshotComponents(container);
      return container;
    }

    protected virtual void AddWorkspaceComponents(IModifiableContainer container) { }

    protected virtual void AddSnapshotComponents(IModifiableContainer container) { }

    protected virtual void AddHostWorkspaceComponents(IModifiableContainer container) { }

    protected virtual void AddClientWorkspaceComponents(IModifiableContainer container) { }

    protected virtual void AddHostSnapshotComponents(IModifiableContainer container) { }

    protected virtual void AddClientSnapshotComponents(IModifiableContainer container) { }
  }
}

namespace JetBrains.dotCover.ClientCore.Workspaces.Model.Embedded
{
  public interface IEmbeddedWorkspaceContainersFactory : IWorkspaceContainersFactory { }

  /// <summary>A workspace living in this process, over its own container.</summary>
  public class EmbeddedWorkspace : IWorkspace
  {
    private readonly LightContainer myContainer;

    public EmbeddedWorkspace(LightContainer container, IWorkspaceContainersFactory containersFactory)
    {
      myContainer = container;
      // Lazy<T> with its default thread-safe mode calls the factory at most once, even if several
      // threads read Value at the same time.
      SnapshotContainer = new Lazy<ILightContainer>(() => containersFactory.CreateSnapshotContainer(container));
      // Puts this workspace into its own container under IWorkspace.
      container.AddComponent<IWorkspace>(this);
    }

    public T GetComponent<T>() => myContainer.GetComponent<T>();

    public Lazy<ILightContainer> SnapshotContainer { get; }
  }

  public class EmbeddedWorkspaceFactory : IWorkspaceFactory
  {
    private readonly LightContainer myShellContainer;
    private readonly IEmbeddedWorkspaceContainersFactory myContainersFactory;
    private readonly IWorkspacesRegistry myWorkspacesRegistry;

    public EmbeddedWorkspaceFactory(Lifetime lifetime, IModifiableContainer shellContainer,
      IEmbeddedWorkspaceProductContextProvider productContextProvider,
      IEmbeddedWorkspaceContainersFactory containersFactory, IWorkspacesRegistry workspacesRegistry, IThreading threading)
    {
      // The shell container must be a LightContainer; any other implementation makes this cast
      // throw InvalidCastException.
      myShellContainer = (LightContainer) shellContainer;
      myContainersFactory = containersFactory;
      myWorkspacesRegistry = workspacesRegistry;
    }

    public IWorkspace CreateWorkspace(Lifetime lifetime)
    {
      // The same lifetime goes to both the new container and the registry.
      var workspace = new EmbeddedWorkspace(myContainersFactory.CreateWorkspaceContainer(myShellContainer, lifetime), myContainersFactory);
      myWorkspacesRegistry.Register(lifetime, workspace);
      return workspace;
    }
  }

  /// <summary>An embedded workspace lives as long as its lifetime; nothing asks it more.</summary>
  public class EmbeddedWorkspaceHealthTracker
  {
    public EmbeddedWorkspaceHealthTracker(Lifetime lifetime) { }
  }

  /// <summary>Binds progress indicators so that operations given their id report to them.</summary>
  public class EmbeddedWorkspaceProgressTracker : IWorkspaceProgressTracker
  {
    private readonly Dictionary<IProgressId, IProgressIndicator> myIndicators = new Dictionary<IProgressId, IProgressIndicator>();

    private sealed class ProgressId : IProgressId { }

    public IProgressId CreateAndBindProgress(Lifetime lifetime, IProgressIndicator progressIndicator)
    {
      // ProgressId does not override Equals, so each call makes a key that equals no other key.
      var id = new ProgressId();
      // The indexer sets the value without throwing on an existing key; calls from several threads
      // are serialized by the lock.
      lock (myIndicators) myIndicators[id] = progressIndicator;
      // Once the lifetime terminates, the binding is removed, and TryGetIndicator returns null for
      // this id.
      lifetime.OnTermination(() => { lock (myIndicators) myIndicators.Remove(id); });
      return id;
    }

    public IProgressIndicator TryGetIndicator(IProgressId id)
    {
      // A null id gives null instead of reaching TryGetValue, which throws on a null key.
      lock (myIndicators) return id != null && myIndicators.TryGetValue(id, out var indicator) ? indicator : null;
    }
  }

  /// <summary>Readies the workspace's components for remote calls; an embedded workspace has none.</summary>
  public class EmbeddedWorkspaceRdExtComponentsInitializer
  {
    public EmbeddedWorkspaceRdExtComponentsInitializer(Lifetime lifetime, IShellLocks shellLocks) { }
  }
}

namespace JetBrains.dotCover.ClientCore.Workspaces.Model
{
  /// <summary>A workspace that lives until it is disposed.</summary>
  public class TransientWorkspace : IWorkspace, IDisposable
  {
    /// <summary>
    /// This object owns the definition; its Lifetime is the one the factory's workspace is created
    /// with.
    /// </summary>
    private readonly LifetimeDefinition myLifetime = new LifetimeDefinition();
    private readonly IWorkspace myWorkspace;

    public TransientWorkspace(IWorkspaceFactory factory)
    {
      // The workspace is created in the constructor, so it lives from construction until Dispose.
      myWorkspace = factory.CreateWorkspace(myLifetime.Lifetime);
    }

    public T GetComponent<T>() => myWorkspace.GetComponent<T>();

    public Lazy<ILightContainer> SnapshotContainer => myWorkspace.SnapshotContainer;

    /// <summary>
    /// Terminating the definition ends the lifetime the factory got and runs whatever was
    /// registered on it with OnTermination.
    /// </summary>
    public void Dispose() => myLifetime.Terminate();
  }
}
