// Stand-in for the vendor's threading services: the simple host runs work on the thread pool and
// guards shared state with one lock.
using System;
using System.Threading.Tasks;

namespace JetBrains.Application.Threading
{
  public interface IShellLocks
  {
    void ExecuteWithWriteLock(Action action);
  }

  public interface IThreading
  {
    Task Start(Action action);
  }

  public class SimpleShellLocks : IShellLocks
  {
    private readonly object myLock = new object();

    public void ExecuteWithWriteLock(Action action)
    {
      lock (myLock) action();
    }
  }

  public class SimpleThreading : IThreading
  {
    public Task Start(Action action) => Task.Run(action);
  }
}
