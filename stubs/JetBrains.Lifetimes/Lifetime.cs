// Stand-in for the vendor's JetBrains.Lifetimes: a lifetime is a scope that ends once, running the
// actions registered on it in reverse order.
using System;
using System.Collections.Generic;

namespace JetBrains.Lifetimes
{
  public class LifetimeDefinition : IDisposable
  {
    private readonly List<Action> myActions = new List<Action>();
    private readonly object myLock = new object();

    public LifetimeDefinition() { Lifetime = new Lifetime(this); }

    public LifetimeDefinition(Lifetime parent) : this()
    {
      parent.OnTermination(Terminate);
    }

    public Lifetime Lifetime { get; }

    public Lifetime Instance => Lifetime;

    public bool IsAlive { get; private set; } = true;

    internal bool Add(Action action)
    {
      lock (myLock)
      {
        if (IsAlive)
        {
          myActions.Add(action);
          return true;
        }
      }
      action();
      return false;
    }

    public void Terminate()
    {
      Action[] actions;
      lock (myLock)
      {
        if (!IsAlive) return;
        IsAlive = false;
        actions = myActions.ToArray();
        myActions.Clear();
      }
      // Each action runs unguarded, so one that throws stops the loop and the actions registered
      // before it never run; rd-net catches and logs each action's exception and goes on.
      for (var i = actions.Length - 1; i >= 0; i--)
        actions[i]();
    }

    public void Dispose() => Terminate();

    public static implicit operator Lifetime(LifetimeDefinition definition) => definition.Lifetime;
  }

  /// <summary>
  /// A sealed class here, so a Lifetime can be null; in rd-net it is a struct whose default value
  /// is the eternal lifetime.
  /// </summary>
  public sealed class Lifetime
  {
    private readonly LifetimeDefinition myDefinition;

    internal Lifetime(LifetimeDefinition definition) { myDefinition = definition; }

    internal static LifetimeDefinition EternalDefinition { get; } = new LifetimeDefinition();

    public static Lifetime Eternal => EternalDefinition.Lifetime;

    public bool IsAlive => myDefinition.IsAlive;

    public bool IsTerminated => !IsAlive;

    public static LifetimeDefinition Define(Lifetime parent) => new LifetimeDefinition(parent);

    public LifetimeDefinition CreateNested() => new LifetimeDefinition(this);

    public Lifetime OnTermination(Action action)
    {
      myDefinition.Add(action);
      return this;
    }

    public Lifetime OnTermination(IDisposable disposable) => OnTermination(disposable.Dispose);

    public void AddAction(Action action) => OnTermination(action);

    /// <summary>A definition that ends as soon as either lifetime ends.</summary>
    public static LifetimeDefinition DefineIntersection(Lifetime first, Lifetime second)
    {
      var definition = new LifetimeDefinition();
      first.OnTermination(definition.Terminate);
      second.OnTermination(definition.Terminate);
      return definition;
    }

    /// <summary>Runs the first action now and the second when the lifetime ends.</summary>
    public void Bracket(Action opening, Action closing)
    {
      opening();
      OnTermination(closing);
    }

    public void AddBracket(Action opening, Action closing) => Bracket(opening, closing);
  }
}
