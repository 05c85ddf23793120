// Stand-in for the vendor's JetBrains.Core: an optional value.
using System;

namespace JetBrains.Core
{
  public struct Maybe<T>
  {
    public static readonly Maybe<T> None = default(Maybe<T>);

    private readonly T myValue;

    public Maybe(T value)
    {
      myValue = value;
      HasValue = true;
    }

    public bool HasValue { get; }

    public T Value => HasValue ? myValue : throw new InvalidOperationException("Maybe has no value");
  }
}
