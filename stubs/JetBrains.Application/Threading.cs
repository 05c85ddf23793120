// Stand-in for the vendor's threading services: the simple host runs work on the thread pool.
using System;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Application.Threading.Tasks;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Application.Threading
{
  public interface IShellLocks
  {
    ITaskHost Tasks { get; }
  }

  public interface IThreading
  {
    ITaskHost Tasks { get; }
    IThreadManager ThreadManager { get; }
    IThreadDispatcher Dispatcher { get; }

    /// <summary>Runs the action once after the delay, unless the lifetime has ended by then.</summary>
    void QueueAt(Lifetime lifetime, string name, TimeSpan delay, Action action);

    /// <summary>Runs the action every period, the first time one period from now, until the lifetime ends.</summary>
    void QueueRecurring(Lifetime lifetime, string name, TimeSpan period, Action action);
  }

  public interface IThreadManager
  {
    /// <summary>Runs the action on a thread of its own; ApartmentState.Unknown leaves the apartment as it is.</summary>
    void ExecuteTask(Action action, ApartmentState apartmentState);
  }

  public interface IThreadDispatcher
  {
    /// <summary>Throws unless called on the dispatcher's own thread.</summary>
    void AssertAccess();
  }

  public class SimpleShellLocks : IShellLocks
  {
    public ITaskHost Tasks { get; } = new TaskHost();
  }

  /// <summary>The thread that creates it is the dispatcher thread; work runs on the thread pool.</summary>
  public class SimpleThreading : IThreading, IThreadManager, IThreadDispatcher
  {
    private static readonly ILogger ourLogger = Logger.GetLogger(typeof(SimpleThreading));
    private readonly Thread myDispatcherThread = Thread.CurrentThread;

    public ITaskHost Tasks { get; } = new TaskHost();

    public IThreadManager ThreadManager => this;

    public IThreadDispatcher Dispatcher => this;

    public void QueueAt(Lifetime lifetime, string name, TimeSpan delay, Action action) =>
      Task.Delay(delay).ContinueWith(_ =>
      {
        if (lifetime.IsAlive) ourLogger.CatchSilent(action);
      });

    public void QueueRecurring(Lifetime lifetime, string name, TimeSpan period, Action action)
    {
      var timer = new Timer(_ =>
      {
        if (lifetime.IsAlive) ourLogger.CatchSilent(action);
      }, null, period, period);
      lifetime.OnTermination(timer.Dispose);
    }

    public void ExecuteTask(Action action, ApartmentState apartmentState)
    {
      var thread = new Thread(() => ourLogger.CatchSilent(action)) { IsBackground = true };
      if (apartmentState != ApartmentState.Unknown)
        thread.SetApartmentState(apartmentState);
      thread.Start();
    }

    public void AssertAccess()
    {
      if (Thread.CurrentThread != myDispatcherThread)
        throw new InvalidOperationException("Must be called on the dispatcher thread");
    }
  }
}

namespace JetBrains.Application.Threading.Tasks
{
  /// <summary>Where the host runs its tasks.</summary>
  public interface ITaskHost
  {
    TaskFactory Factory { get; }
    TaskScheduler Scheduler { get; }
  }

  public class TaskHost : ITaskHost
  {
    public TaskScheduler Scheduler => TaskScheduler.Default;
    public TaskFactory Factory { get; } = new TaskFactory(TaskScheduler.Default);
  }

  /// <summary>How a task is to be run; the simple host runs every kind on its scheduler.</summary>
  public enum Scheduling
  {
    MainGuard
  }

  public enum TaskPriority
  {
    Normal,
    High
  }

  public static class TaskHostEx
  {
    /// <summary>Starts the action unless the lifetime has ended, in which case the task is canceled.</summary>
    public static Task StartNew(this ITaskHost tasks, Lifetime lifetime, Scheduling scheduling, Action action)
    {
      if (lifetime.IsTerminated)
        return Task.FromCanceled(new CancellationToken(true));
      return tasks.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, tasks.Scheduler);
    }
  }

  /// <summary>
  /// Runs queued actions one at a time, high priority ones first; a task completes with the tasks
  /// attached to it. Actions that come up after the lifetime has ended are skipped.
  /// </summary>
  public sealed class SingleThreadExecutorView
  {
    private readonly object myLock = new object();
    private readonly Lifetime myLifetime;
    private readonly ITaskHost myTasks;
    private readonly System.Collections.Generic.List<Task> myHigh = new System.Collections.Generic.List<Task>();
    private readonly System.Collections.Generic.List<Task> myNormal = new System.Collections.Generic.List<Task>();
    private bool myRunning;

    public SingleThreadExecutorView(Lifetime lifetime, ITaskHost tasks, string name)
    {
      myLifetime = lifetime;
      myTasks = tasks;
    }

    public Task Queue(Action action, TaskPriority priority = TaskPriority.Normal)
    {
      var task = new Task(() =>
      {
        if (myLifetime.IsAlive) action();
      });
      lock (myLock)
      {
        (priority == TaskPriority.High ? myHigh : myNormal).Add(task);
        if (myRunning) return task;
        myRunning = true;
      }
      RunNext();
      return task;
    }

    private void RunNext()
    {
      Task next;
      lock (myLock)
      {
        var queue = myHigh.Count > 0 ? myHigh : myNormal;
        if (queue.Count == 0)
        {
          myRunning = false;
          return;
        }
        next = queue[0];
        queue.RemoveAt(0);
      }
      next.ContinueWith(_ => RunNext(), TaskContinuationOptions.ExecuteSynchronously);
      next.Start(myTasks.Scheduler);
    }
  }
}
