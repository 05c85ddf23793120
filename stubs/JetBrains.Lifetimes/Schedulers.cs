// Stand-in for the vendor's JetBrains.Collections.Viewable schedulers and viewable property (rd-net's
// Lifetimes library): the synchronous scheduler, a scheduler on its own thread, and InvokeSync.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;
using JetBrains.Lifetimes;

namespace JetBrains.Collections.Viewable
{
  /// <summary>Runs queued actions.</summary>
  public interface IScheduler
  {
    void Queue(Action action);
  }

  public static class SchedulerEx
  {
    /// <summary>Runs the action on the scheduler and waits for it; its exception is rethrown here. The
    /// calling thread must not be the scheduler's own.</summary>
    public static void InvokeSync(this IScheduler scheduler, Action action)
    {
      Exception error = null;
      using (var done = new ManualResetEventSlim(false))
      {
        scheduler.Queue(() =>
        {
          try { action(); }
          catch (Exception e) { error = e; }
          finally { done.Set(); }
        });
        done.Wait();
      }

      if (error != null)
        ExceptionDispatchInfo.Capture(error).Throw();
    }
  }

  /// <summary>Runs every action at once on the calling thread.</summary>
  public sealed class SynchronousScheduler : IScheduler
  {
    public static SynchronousScheduler Instance { get; } = new SynchronousScheduler();

    private SynchronousScheduler() { }

    public void Queue(Action action) => action();

    /// <summary>The stand-in is active on every thread already, so this only keeps the call valid.</summary>
    public void SetActive(Lifetime lifetime) { }
  }

  /// <summary>Runs actions one by one on a dedicated background thread until its lifetime ends.</summary>
  public sealed class SingleThreadScheduler : IScheduler
  {
    private readonly BlockingCollection<Action> myQueue = new BlockingCollection<Action>();
    private readonly Thread myThread;
    private int myPending; // queued plus running

    private SingleThreadScheduler(string name)
    {
      myThread = new Thread(Run) { Name = name, IsBackground = true };
    }

    public static SingleThreadScheduler RunOnSeparateThread(Lifetime lifetime, string name)
    {
      var scheduler = new SingleThreadScheduler(name);
      scheduler.myThread.Start();
      // Actions queued before the end still run; Queue throws afterwards.
      lifetime.OnTermination(() => scheduler.myQueue.CompleteAdding());
      return scheduler;
    }

    public bool IsIdle => Volatile.Read(ref myPending) == 0;

    public void Queue(Action action)
    {
      Interlocked.Increment(ref myPending);
      try
      {
        myQueue.Add(action);
      }
      catch
      {
        Interlocked.Decrement(ref myPending);
        throw;
      }
    }

    private void Run()
    {
      foreach (var action in myQueue.GetConsumingEnumerable())
      {
        try { action(); }
        catch (Exception e) { Trace.WriteLine(myThread.Name + ": unhandled exception: " + e); }
        finally { Interlocked.Decrement(ref myPending); }
      }
    }
  }

  /// <summary>A value read and written from any thread.</summary>
  public sealed class ViewableProperty<T>
  {
    private readonly object myLock = new object();
    private T myValue;

    public ViewableProperty(T value) { myValue = value; }

    public T Value
    {
      get { lock (myLock) return myValue; }
      set { lock (myLock) myValue = value; }
    }
  }
}
