// Stand-in for the older platform's lifetime helpers in JetBrains.DataFlow: the eternal lifetime
// and a collection whose viewers see each item for as long as it is in the collection.
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  /// <summary>
  /// The older platform's lifetime factory. A file inside namespace JetBrains can't reach it by its
  /// short name, which finds the namespace JetBrains.Lifetimes first: such files call Lifetime.Define.
  /// </summary>
  public static class Lifetimes { }

  public static class EternalLifetime
  {
    public static Lifetime Instance => Lifetime.Eternal;

    public static LifetimeDefinition Definition => Lifetime.EternalDefinition;
  }

  public class ViewableCollection<T> : IEnumerable<T>
  {
    private readonly object myLock = new object();
    private readonly List<T> myItems = new List<T>();
    private readonly List<KeyValuePair<Lifetime, Action<Lifetime, T>>> myViewers = new List<KeyValuePair<Lifetime, Action<Lifetime, T>>>();
    private readonly List<KeyValuePair<T, LifetimeDefinition>> myItemLifetimes = new List<KeyValuePair<T, LifetimeDefinition>>();

    public ViewableCollection(Lifetime lifetime) { }

    public int Count
    {
      get { lock (myLock) return myItems.Count; }
    }

    /// <summary>Calls the handler for each item now and later added, with a lifetime that ends when the item is removed.</summary>
    public void View(Lifetime lifetime, Action<Lifetime, T> handler)
    {
      T[] items;
      lock (myLock)
      {
        myViewers.Add(new KeyValuePair<Lifetime, Action<Lifetime, T>>(lifetime, handler));
        items = myItems.ToArray();
      }
      foreach (var item in items)
        Show(lifetime, handler, item);
    }

    public void Add(T item)
    {
      KeyValuePair<Lifetime, Action<Lifetime, T>>[] viewers;
      lock (myLock)
      {
        myItems.Add(item);
        viewers = myViewers.ToArray();
      }
      foreach (var viewer in viewers)
        Show(viewer.Key, viewer.Value, item);
    }

    public bool Remove(T item)
    {
      var ended = new List<LifetimeDefinition>();
      lock (myLock)
      {
        if (!myItems.Remove(item)) return false;
        foreach (var pair in myItemLifetimes.FindAll(p => EqualityComparer<T>.Default.Equals(p.Key, item)))
        {
          ended.Add(pair.Value);
          myItemLifetimes.Remove(pair);
        }
      }
      foreach (var definition in ended)
        definition.Terminate();
      return true;
    }

    public bool Contains(T item)
    {
      lock (myLock) return myItems.Contains(item);
    }

    public IEnumerator<T> GetEnumerator()
    {
      lock (myLock) return ((IEnumerable<T>) myItems.ToArray()).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    private void Show(Lifetime viewerLifetime, Action<Lifetime, T> handler, T item)
    {
      if (viewerLifetime.IsTerminated) return;
      var definition = viewerLifetime.CreateNested();
      lock (myLock) myItemLifetimes.Add(new KeyValuePair<T, LifetimeDefinition>(item, definition));
      handler(definition.Lifetime, item);
    }
  }
}
