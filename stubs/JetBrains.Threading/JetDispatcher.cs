// Stand-in for the vendor's threading helpers: waiting for a task on the calling thread.
using System;
using System.Threading.Tasks;

namespace JetBrains.Threading
{
  public enum OnWaitTimeout
  {
    ReturnFalse,
    ThrowException
  }

  public static class JetDispatcher
  {
    /// <summary>Waits for the task; its failure comes out as the task's AggregateException.</summary>
    public static bool RunOrSleep(Task task, TimeSpan timeout, OnWaitTimeout onTimeout)
    {
      var finished = timeout == TimeSpan.MaxValue ? WaitForever(task) : task.Wait(timeout);
      if (finished)
      {
        if (task.IsFaulted || task.IsCanceled) task.Wait();
        return true;
      }
      if (onTimeout == OnWaitTimeout.ThrowException)
        throw new TimeoutException("The operation has timed out");
      return false;
    }

    /// <summary>Waits while the condition holds; false when the time ran out first.</summary>
    public static bool RunOrSleep(Func<bool> condition, TimeSpan timeout, OnWaitTimeout onTimeout)
    {
      var stopwatch = System.Diagnostics.Stopwatch.StartNew();
      while (condition())
      {
        if (stopwatch.Elapsed >= timeout)
        {
          if (onTimeout == OnWaitTimeout.ThrowException)
            throw new TimeoutException("The operation has timed out");
          return false;
        }
        System.Threading.Thread.Sleep(10);
      }
      return true;
    }

    private static bool WaitForever(Task task)
    {
      ((IAsyncResult) task).AsyncWaitHandle.WaitOne();
      return true;
    }
  }

  public static class TaskEx
  {
    public static void RunOrSleep(this Task task) => JetDispatcher.RunOrSleep(task, TimeSpan.MaxValue, OnWaitTimeout.ThrowException);
  }
}
