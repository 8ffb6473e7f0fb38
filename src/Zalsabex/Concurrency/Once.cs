using System;
using System.Collections.Generic;
using Base;

namespace Zalsabex.Concurrency
{
    /// <summary>
    /// Runs a fetch at most once. Callers that arrive while it runs wait for it and share its
    /// result; callers after it finished get the same result at once, a failure included. To fetch
    /// again, a caller replaces the instance.
    /// </summary>
    public sealed class Once<T>
    {
        private readonly object _lock = new object();
        private List<ResultCallback<T>> _waiting = new List<ResultCallback<T>>();
        private bool _started;
        private Result<T> _result;

        public void Do(Action<ResultCallback<T>> fetch, ResultCallback<T> cb_result)
        {
            bool start;
            lock (_lock)
            {
                if (_waiting == null)
                {
                    start = false;
                }
                else
                {
                    _waiting.Add(cb_result);
                    start = !_started;
                    _started = true;
                    cb_result = null;
                }
            }

            if (cb_result != null)
            {
                cb_result(_result);
                return;
            }

            if (start)
            {
                fetch(result =>
                {
                    List<ResultCallback<T>> waiting;
                    lock (_lock)
                    {
                        _result = result;
                        waiting = _waiting;
                        _waiting = null;
                    }
                    foreach (var cb in waiting)
                        cb(result);
                });
            }
        }
    }
}
