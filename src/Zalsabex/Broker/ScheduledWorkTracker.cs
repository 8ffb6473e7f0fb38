using System;
using Base;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker
{
// Shared scheduled-work usage-window guard. The background analysis, metadata
// fetch, reidentify and scanner-retry singletons all need the same scheduled
// work gating: check the usage window and queue depth before starting work,
// resume partial batches when the window opens mid-batch, and pause when it
// closes. Consumers own shouldrespectschedule, getqueuecount, processqueue and
// any optional extra window-open or window-closed behavior.
public class ScheduledWorkTracker : IDisposable
{
   public ScheduledWorkTracker(
         CallingThread cx,
         IScheduledWorkSource bgWork,
         string processName,
         Func<bool> shouldRespectSchedule,
         Func<int> getQueueCount,
         Action processQueue,
         Action onWindowOpenedExtra = null,
         Action onWindowClosedExtra = null)
   {
      _cx = cx;
      _bgWork = bgWork;
      _processName = processName;
      _shouldRespectSchedule = shouldRespectSchedule;
      _getQueueCount = getQueueCount;
      _processQueue = processQueue;
      _onWindowOpenedExtra = onWindowOpenedExtra;
      _onWindowClosedExtra = onWindowClosedExtra;

      // Subscribing in the constructor means events can arrive before the owner finishes its own
      // setup; every handler hops to _cx before acting.
      _bgWork.ScheduledWorkTime += _OnScheduledWorkTime;
      _bgWork.WindowOpened += _OnWindowOpened;
      _bgWork.WindowClosed += _OnWindowClosed;
   }

   public void Dispose()
   {
      if(_disposed) return;
      _disposed = true;
      _bgWork.ScheduledWorkTime -= _OnScheduledWorkTime;
      _bgWork.WindowOpened -= _OnWindowOpened;
      _bgWork.WindowClosed -= _OnWindowClosed;
   }

   private void _OnScheduledWorkTime()
   {
      _cx.Post(()=>
      {
         // The disposed check runs on _cx because an event may be queued before Dispose detaches
         // the handlers.
         if(_disposed) return;
         if(!_shouldRespectSchedule()) return;
         if(_getQueueCount() > 0)
         {
            // The queue count is read a second time here only for the log, so it may differ from
            // the value tested.
            Log.WriteTrace($"[{_processName}] scheduler tick: processing queue (count={_getQueueCount()})");
            _processQueue();
         }
      });
   }

   private void _OnWindowOpened()
   {
      _cx.Post(()=>
      {
         if(_disposed) return;
         // When the schedule is ignored, window changes neither log nor run the extra hook;
         // scheduler ticks are ignored too.
         if(!_shouldRespectSchedule()) return;
         Log.WriteInfo("[" + _processName + "] window opened");
         // The extra hook runs before the batch resumes, so it can prepare state the queue
         // processing relies on.
         _onWindowOpenedExtra?.Invoke();
         // Resume partial batch if there are any active
         if(_getQueueCount() > 0) _processQueue();
      });
   }

   private void _OnWindowClosed()
   {
      _cx.Post(()=>
      {
         if(_disposed) return;
         // Unlike window opening, the closed hook runs even when the schedule is not respected.
         if(_shouldRespectSchedule()) Log.WriteInfo("[" + _processName + "] window closed");
         _onWindowClosedExtra?.Invoke();
      });
   }

   private readonly CallingThread _cx;
   private readonly IScheduledWorkSource _bgWork;
   private readonly string _processName;
   private readonly Func<bool> _shouldRespectSchedule;
   private readonly Func<int> _getQueueCount;
   private readonly Action _processQueue;
   private readonly Action _onWindowOpenedExtra;
   private readonly Action _onWindowClosedExtra;
   private bool _disposed;
}

}
