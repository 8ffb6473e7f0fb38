/*
 * Queues an action through ThreadUtil and lets Finish block until it ends, rethrowing any captured
 * exception as the inner exception.
 */
using System;
using System.Threading;

namespace Base {
  public class AwaitableBackgroundWork {
    private Exception _ex = null;
    private readonly ManualResetEvent _mre = new ManualResetEvent(false);

    public static AwaitableBackgroundWork Start(Action ac) {
      return new AwaitableBackgroundWork(ac);
    }

    private AwaitableBackgroundWork(Action ac) {
      ThreadUtil.QueueUserWorkItem((_) => {
        try {
          ac();
        } catch (Exception ex) {
          _ex = ex;
        } finally {
          // Set in finally so Finish also wakes after a failure.
          _mre.Set();
        }
      });
    }

    public void Finish() {
      _mre.WaitOne();
      if (null != _ex) {
        throw new Exception("background work item failed", _ex);
      }
    }
  }
}
