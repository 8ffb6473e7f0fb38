namespace Eldelin.Metadata {
  /// <summary>
  /// Utility functions for async work in worker threads.
  /// </summary>
  using System;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Collections;
  
  public static class AsyncUtils {
    /// <summary>
    /// This is a common pattern for worker threads. The work runs on a worker
    /// thread and must not call back into the calling thread.
    /// You can have a local function that throws an exception on error.
    /// This is not for things with return values.
    /// </summary>
    
    // use like this
    // foreach(var x in Execute(..)) {}
    
    public static IEnumerable Execute(Action cb_work, IAsyncState state) {
      // Marked begun before the task starts, so the state never sees the end before the begin.
      state.BeganAsyncOperation();
      Task.Factory.StartNew(() => {
        try {
          cb_work();
          state.EndedAsyncOperation();
        } catch (Exception ex) {
          state.EndedAsyncOperation(ex);
        }
      });
      // Nothing runs until the caller enumerates; the one null step gives control back while the
      // work proceeds.
      yield return null;
    }
    
    public static IEnumerable Sleep(Int32 delay_seconds, IAsyncState state) {
      state.BeganAsyncOperation();
      Timer timer = null;
      timer = new Timer((_) => {
        timer.Dispose();
        state.EndedAsyncOperation();
      });
      timer.Change(delay_seconds * 1000, Timeout.Infinite);
      yield return null;
    }
  }
}
