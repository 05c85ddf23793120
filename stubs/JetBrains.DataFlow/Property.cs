// Stand-in for the vendor's JetBrains.DataFlow: an observable property whose changes reach the
// handlers advised on it for as long as their lifetime lives.
using System;
using System.Collections.Generic;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public class PropertyChangedEventArgs<T>
  {
    public PropertyChangedEventArgs(T @new)
    {
      New = @new;
    }

    public T New { get; }
  }

  public interface ISignal<T>
  {
    void Advise(Lifetime lifetime, Action<T> handler);
    void Fire(T value);
  }

  public interface IProperty<T>
  {
    T Value { get; set; }
    ISignal<PropertyChangedEventArgs<T>> Change { get; }
    void SetValue(T value);
  }

  public class Signal<T> : ISignal<T>
  {
    private readonly List<Action<T>> myHandlers = new List<Action<T>>();

    public Signal() { }

    /// <summary>The lifetime and the name serve the vendor's diagnostics; the stand-in keeps neither.</summary>
    public Signal(Lifetime lifetime, string name) { }

    public void Advise(Lifetime lifetime, Action<T> handler)
    {
      lock (myHandlers) myHandlers.Add(handler);
      lifetime.OnTermination(() => { lock (myHandlers) myHandlers.Remove(handler); });
    }

    public void Fire(T value)
    {
      Action<T>[] handlers;
      lock (myHandlers) handlers = myHandlers.ToArray();
      foreach (var handler in handlers) handler(value);
    }
  }

  public class Property<T> : IProperty<T>
  {
    private readonly Signal<PropertyChangedEventArgs<T>> myChange = new Signal<PropertyChangedEventArgs<T>>();
    private T myValue;

    public Property(string id = null) { }

    public T Value
    {
      get => myValue;
      set => SetValue(value);
    }

    public ISignal<PropertyChangedEventArgs<T>> Change => myChange;

    public void SetValue(T value)
    {
      if (EqualityComparer<T>.Default.Equals(myValue, value)) return;
      myValue = value;
      myChange.Fire(new PropertyChangedEventArgs<T>(value));
    }
  }

  public static class SignalEx
  {
    public static void Advise_HasNew<T>(this ISignal<PropertyChangedEventArgs<T>> signal, Lifetime lifetime,
      Action<PropertyChangedEventArgs<T>> handler) => signal.Advise(lifetime, handler);
  }
}
