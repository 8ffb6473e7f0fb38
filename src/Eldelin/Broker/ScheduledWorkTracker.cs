/*
 * Connects a queue kept elsewhere to the schedule events of a BackgroundWork instance, using
 * callbacks for the schedule check, the queue size, processing, and optional window hooks. The
 * constructor subscribes to three events and Dispose removes them. Each handler only posts its
 * work to the given CallingThread, where the disposed flag is checked again. When the schedule
 * check returns false, scheduled ticks and window openings do nothing, while window closings still
 * log and run their hook.
 */
using System;
using Base;

namespace Eldelin.Broker
{
    public class ScheduledWorkTracker : IDisposable
    {
        private readonly CallingThread _cx;
        private readonly BackgroundWork _bgWork;
        private readonly string _processName;
        private readonly Func<bool> _shouldRespectSchedule;
        private readonly Func<int> _getQueueCount;
        private readonly Action _processQueue;
        private readonly Action _onWindowOpenedExtra;
        private readonly Action _onWindowClosedExtra;
        /// <summary>
        /// Set by Dispose and checked inside every posted delegate, so work posted before disposal
        /// returns without calling any callback.
        /// </summary>
        private bool _disposed;

        public ScheduledWorkTracker(CallingThread cx,
                                    BackgroundWork bgWork,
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

            _bgWork.ScheduledWorkTime += _OnScheduledWorkTime;
            _bgWork.WindowOpened += _OnWindowOpened;
            _bgWork.WindowClosed += _OnWindowClosed;
        }

        public void Dispose()
        {
            // A repeated call returns here, so the handlers are removed only once.
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            _bgWork.ScheduledWorkTime -= _OnScheduledWorkTime;
            _bgWork.WindowOpened -= _OnWindowOpened;
            _bgWork.WindowClosed -= _OnWindowClosed;
        }

        private void _OnScheduledWorkTime()
        {
            _cx.Post(delegate
            {
                if (_disposed) return;
                if (!_shouldRespectSchedule()) return;
                // Nothing is processed when the queue is empty; the count callback is called a
                // second time for the log message.
                if (_getQueueCount() > 0)
                {
                    Log.WriteTrace("[{0}] scheduler tick: processing queue (count={1})", _processName, _getQueueCount());
                    _processQueue();
                }
            });
        }

        // Window just opened.
        // Process any queued items.
        private void _OnWindowOpened()
        {
            _cx.Post(delegate
            {
                if (_disposed) return;
                if (!_shouldRespectSchedule()) return;

                Log.WriteInfo("[{0}] window opened", _processName);

                // The extra hook runs before the queue is processed, and only when the schedule
                // check passed.
                _onWindowOpenedExtra?.Invoke();

                if (_getQueueCount() > 0)
                {
                    _processQueue();
                }
            });
        }

        // Window just closed.
        private void _OnWindowClosed()
        {
            _cx.Post(delegate
            {
                if (_disposed) return;

                Log.WriteInfo("[{0}] window closed", _processName);

                _onWindowClosedExtra?.Invoke();
            });
        }
    }
}
