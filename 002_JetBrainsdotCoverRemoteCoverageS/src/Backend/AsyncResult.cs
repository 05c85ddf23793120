/*
 * Minimal IAsyncResult for asynchronous operations. The owner creates it with a callback and
 * state, gives it to the caller, and later calls one Complete overload. That call sets a
 * manual-reset event, which stays set, and then invokes the callback if one was given. The
 * Exception and Result values are stored before the event is set, so a waiter woken by the handle
 * can read them.
 */
using System;
using System.Threading;

namespace JetBrains.dotCover.RemoteCoverageServer.Backend
{
  internal class AsyncResult : IAsyncResult
  {
    private readonly AsyncCallback myCallback;
    private readonly object myState;
    private readonly ManualResetEvent myIsCompletedEvent;
    private Exception myException;

    public AsyncResult(AsyncCallback callback, object state)
    {
      myCallback = callback;
      myState = state;
      myIsCompletedEvent = new ManualResetEvent(false);
    }


    #region IAsyncResult members

    public object AsyncState
    {
      get { return myState; }
    }


    public WaitHandle AsyncWaitHandle
    {
      get { return myIsCompletedEvent; }
    }


    public bool CompletedSynchronously
    {
      // Completion always comes from another call to Complete, never from inside the begin call.
      get { return false; }
    }


    public bool IsCompleted
    {
      // A zero timeout only polls the event, so this property never blocks.
      get { return myIsCompletedEvent.WaitOne(0, false); }
    }

    #endregion


    public Exception Exception
    {
      get { return myException; }
    }


    public void Complete()
    {
      // The event is set before the callback runs, so a callback that checks IsCompleted or waits
      // on the handle sees the operation as finished.
      myIsCompletedEvent.Set();

      if (myCallback != null)
      {
        myCallback(this);
      }
    }


    public void Complete(Exception exception)
    {
      myException = exception;
      Complete();
    }
  }


  internal class AsyncResult<TResult> : AsyncResult
  {
    private TResult myResult;

    public AsyncResult(AsyncCallback callback, object state) : base(callback, state)
    {}


    public TResult Result
    {
      get { return myResult; }
    }


    public void Complete(TResult result)
    {
      myResult = result;
      Complete();
    }
  }
}
