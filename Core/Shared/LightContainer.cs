using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Lifetimes;

namespace JetBrains.dotCover.Shared.LightContainer
{
  /// <summary>Components found by the type they are asked for: the first added one that is of it.</summary>
  public interface ILightContainer
  {
    T GetComponent<T>();
    T TryGetComponent<T>() where T : class;
    IReadOnlyCollection<T> GetComponents<T>();
  }

  public interface IModifiableContainer : ILightContainer
  {
    void AddComponent<T>(T component);
  }

  /// <summary>
  /// A container with an optional parent: a workspace container sees the shell's components, a
  /// snapshot container those of its workspace.
  /// </summary>
  public class LightContainer : IModifiableContainer
  {
    private readonly LightContainer myParent;
    private readonly List<object> myComponents = new List<object>();

    public LightContainer(LightContainer parent = null)
    {
      myParent = parent;
    }

    public void AddComponent<T>(T component)
    {
      lock (myComponents)
        myComponents.Add(component);
    }

    public T TryGetComponent<T>() where T : class => GetComponents<T>().FirstOrDefault();

    public T GetComponent<T>()
    {
      foreach (var component in GetComponents<T>())
        return component;
      throw new InvalidOperationException($"Component {typeof(T).Name} is not registered");
    }

    public IReadOnlyCollection<T> GetComponents<T>()
    {
      object[] own;
      lock (myComponents)
        own = myComponents.ToArray();
      var result = own.OfType<T>();
      return myParent == null ? result.ToList() : result.Concat(myParent.GetComponents<T>()).ToList();
    }
  }
}

namespace JetBrains.dotCover.Shared.DotCoverHost
{
  using JetBrains.Application.Hosting;
  using JetBrains.dotCover.Shared.LightContainer;

  public interface IDotCoverHost
  {
    ILightContainer GetContainer();

    /// <summary>Blocks the calling thread until a shutdown is requested.</summary>
    void RunMessageLoop();

    void RequestShutdown();
  }

  /// <summary>The host whose shell container the component factories fill by hand.</summary>
  public class SimpleHost : IDotCoverHost
  {
    private readonly LightContainer myContainer = new LightContainer();
    private readonly System.Threading.ManualResetEvent myShutdownRequested = new System.Threading.ManualResetEvent(false);

    public SimpleHost(Lifetime lifetime)
    {
      myContainer.AddComponent(lifetime);
    }

    public SimpleHost(Lifetime lifetime, IHostCommandLine commandLine)
      : this(lifetime)
    {
      myContainer.AddComponent(commandLine);
    }

    public IModifiableContainer GetModifiableContainer() => myContainer;

    public ILightContainer GetContainer() => myContainer;

    public void RunMessageLoop() => myShutdownRequested.WaitOne();

    public void RequestShutdown() => myShutdownRequested.Set();
  }

  /// <summary>
  /// The host over the vendor's zone-based shell, which this build does not have: the programs run
  /// on the simple host.
  /// </summary>
  public class ShellBasedHost : IDotCoverHost
  {
    public ShellBasedHost(Type entryPointZone, IHostCommandLine commandLine) =>
      throw new NotSupportedException("The shell-based host is not part of this build; the simple host is used.");

    public ILightContainer GetContainer() => throw new NotSupportedException();

    public void RunMessageLoop() => throw new NotSupportedException();

    public void RequestShutdown() => throw new NotSupportedException();
  }
}
