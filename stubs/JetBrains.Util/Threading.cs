// Stand-in for the vendor's JetBrains.Util.Threading: a lifetime whose end waits for the actions
// running under it, and attaching a task to the task that is running.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Lifetimes;

namespace JetBrains.Util.Threading
{
  /// <summary>
  /// Actions run only while the lifetime lives, and its termination waits until the running ones
  /// (other than one on the terminating thread) have finished.
  /// </summary>
  public sealed class SynchronizedLifetime
  {
    public enum TerminationThreadAffinity
    {
      AnyThread
    }

    private readonly object myLock = new object();
    private readonly List<Thread> myRunning = new List<Thread>();
    private bool myTerminated;

    public SynchronizedLifetime(Lifetime lifetime)
      : this(lifetime, TerminationThreadAffinity.AnyThread)
    {
    }

    public SynchronizedLifetime(Lifetime lifetime, TerminationThreadAffinity affinity)
    {
      Lifetime = lifetime;
      lifetime.OnTermination(() =>
      {
        lock (myLock)
        {
          myTerminated = true;
          while (myRunning.Exists(thread => thread != Thread.CurrentThread))
            Monitor.Wait(myLock);
        }
      });
    }

    public Lifetime Lifetime { get; }

    /// <summary>False when the lifetime had ended and the action did not run.</summary>
    public bool ExecuteIfNotTerminated(Action action)
    {
      lock (myLock)
      {
        if (myTerminated) return false;
        myRunning.Add(Thread.CurrentThread);
      }
      try
      {
        action();
        return true;
      }
      finally
      {
        lock (myLock)
        {
          myRunning.Remove(Thread.CurrentThread);
          Monitor.PulseAll(myLock);
        }
      }
    }
  }
}

namespace JetBrains.Util.Threading.Tasks
{
  public static class TasksEx
  {
    /// <summary>Makes the task a child of the task running now: that one completes after it and takes its fault.</summary>
    public static Task AttachedToParent(this Task task) =>
      task.ContinueWith(t =>
        {
          if (t.Exception != null) throw t.Exception;
        }, CancellationToken.None, TaskContinuationOptions.AttachedToParent | TaskContinuationOptions.ExecuteSynchronously,
        TaskScheduler.Default);
  }
}
