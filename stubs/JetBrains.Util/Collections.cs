// Stand-in for the vendor's platform collections: a pair and a one-to-many map.
using System;
using System.Collections.Generic;
using System.Linq;

namespace JetBrains.Util
{
  public struct Pair<TFirst, TSecond>
  {
    public Pair(TFirst first, TSecond second)
    {
      First = first;
      Second = second;
    }

    public TFirst First { get; }
    public TSecond Second { get; }
  }

  public static class Pair
  {
    public static Pair<TFirst, TSecond> Of<TFirst, TSecond>(TFirst first, TSecond second) =>
      new Pair<TFirst, TSecond>(first, second);
  }

  /// <summary>Keys in the order they were first added; each maps to a list of values.</summary>
  public class OneToListMap<TKey, TValue> : IEnumerable<KeyValuePair<TKey, IList<TValue>>>
  {
    private readonly Dictionary<TKey, List<TValue>> myMap;
    private readonly List<TKey> myKeys = new List<TKey>();

    public OneToListMap() : this(EqualityComparer<TKey>.Default) { }

    public OneToListMap(IEqualityComparer<TKey> comparer)
    {
      myMap = new Dictionary<TKey, List<TValue>>(comparer);
    }

    public IList<TValue> this[TKey key] =>
      myMap.TryGetValue(key, out var list) ? list : new TValue[0];

    public IEnumerable<TKey> Keys => myKeys;

    public int Count => myKeys.Count;

    public void Add(TKey key, TValue value)
    {
      if (!myMap.TryGetValue(key, out var list))
      {
        myMap[key] = list = new List<TValue>();
        myKeys.Add(key);
      }
      list.Add(value);
    }

    public IEnumerator<KeyValuePair<TKey, IList<TValue>>> GetEnumerator() =>
      myKeys.Select(k => new KeyValuePair<TKey, IList<TValue>>(k, myMap[k])).ToList().GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    public void RemoveKey(TKey key)
    {
      if (myMap.Remove(key))
        myKeys.RemoveAll(k => myMap.Comparer.Equals(k, key));
    }

    public void Clear()
    {
      myMap.Clear();
      myKeys.Clear();
    }
  }

  public static class Lazy
  {
    public static Lazy<T> Of<T>(Func<T> factory, bool isThreadSafe) => new Lazy<T>(factory, isThreadSafe);
  }
}
