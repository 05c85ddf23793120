// Stand-in for the vendor's platform utilities: strings, empty collections, temp files, the
// current directory and relative paths.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JetBrains.Util
{
  public static class EmptyArray<T>
  {
    public static readonly T[] Instance = new T[0];
  }

  public static class EmptyList<T>
  {
    public static readonly IList<T> Instance = new T[0];
  }

  public class JetHashSet<T> : HashSet<T>
  {
    public JetHashSet() { }
    public JetHashSet(IEqualityComparer<T> comparer) : base(comparer) { }
    public JetHashSet(IEnumerable<T> items) : base(items) { }
  }

  public static class CollectionUtil
  {
    public static TCollection AddRangeFluent<TCollection, T>(this TCollection collection, IEnumerable<T> items)
      where TCollection : ICollection<T>
    {
      foreach (var item in items) collection.Add(item);
      return collection;
    }

    public static T[] AsArray<T>(this IEnumerable<T> items) => items as T[] ?? items.ToArray();

    public static bool IsEmpty<T>(this IEnumerable<T> items) => !items.Any();

    public static bool IsEmpty<TKey, TValue>(this OneToListMap<TKey, TValue> map) => map.Count == 0;

    public static string Join<T>(this IEnumerable<T> items, string separator) => string.Join(separator, items);

    public static TValue GetValueSafe<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) =>
      dictionary.TryGetValue(key, out var value) ? value : default(TValue);

    public static TValue GetOrCreateValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> create)
    {
      if (!dictionary.TryGetValue(key, out var value))
        dictionary[key] = value = create();
      return value;
    }
  }

  public static class StringUtil
  {
    public static bool IsEmpty(string value) => string.IsNullOrEmpty(value);
    public static bool IsNullOrEmpty(string value) => string.IsNullOrEmpty(value);
    public static string Join<T>(IEnumerable<T> items, string separator) => string.Join(separator, items);
  }

  /// <summary>A path relative to another; '\' and '/' both separate its parts.</summary>
  public sealed class RelativePath
  {
    private RelativePath(string path) { Path = path; }

    public string Path { get; }

    public static RelativePath Parse(string path) =>
      new RelativePath(path.Replace('\\', System.IO.Path.DirectorySeparatorChar).Replace('/', System.IO.Path.DirectorySeparatorChar));
  }

  public static class FileSystemUtil
  {
    public static FileSystemPath GetCurrentDirectory() => FileSystemPath.Parse(Directory.GetCurrentDirectory());
  }

}
