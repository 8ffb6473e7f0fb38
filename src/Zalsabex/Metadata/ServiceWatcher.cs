using System;
using System.Threading;
using Base;
using Zalsabex;

namespace Zalsabex.Metadata
{
    /// <summary>
    /// Tracks whether a remote service is usable. After repeated failures it marks the service
    /// unavailable and polls cb_testservice on a growing back-off until the test succeeds.
    /// </summary>
    public class ServiceWatcher
    {
        public string ServiceName { get; private set; }
        public delegate bool TestServiceDelegate();

        public ServiceWatcher(string servicename, TestServiceDelegate cb_testservice)
        {
            ServiceName = servicename;
            _cb_testservice = cb_testservice;
            // The timer is created without a due time, so it stays idle until a failure schedules
            // it.
            _backofftimer = new System.Threading.Timer(new TimerCallback(d => _TestService()));
            _isavailable = true;
            _failcount = 0;
        }

        /// <summary>
        /// Gets/Sets availability of the service.
        /// The Set accessor will invoke any registered IsAvailableChanged delegates.
        /// </summary>
        public event Action<bool> IsAvailableChanged;
        object _lock = new object();

        public bool IsAvailable
        {
            get { return _isavailable; }
            set
            {
                // The change event is raised while the lock is held, so handlers must not block on
                // another thread that calls into this watcher.
                lock (_lock)
                {
                    if (_isavailable != value)
                    {
                        _isavailable = value;
                        if (IsAvailableChanged != null)
                            IsAvailableChanged(_isavailable);
                    }
                }
            }
        }

        /// <summary>
        /// Called from derived class to indicate that a service operation failed.
        /// When accumulated failures exceed maxfailcount, the IsAvailable property is set to false and
        /// a ServiceUnavailableException is thrown.
        /// A timer thread is then started to test service-availability periodically using the supplied cb_testservice
        /// delegate in the constructor.
        /// The timer interval increases with accumulated failures from a minimum of
        /// 5 seconds up to 300 seconds (5 minutes) to a maximum.
        /// When a call to the cb_testservice delegate returns true, the timer is stopped, IsAvailable is set
        /// to true and all accumulated failures are discarded.
        /// </summary>
        /// <param name="desc">description of the failure only to assist with debugging.</param>
        /// <returns>Remaining number of attempts.</returns>
        public int OnRequestFailed(Exception ex, string desc = null)
        {
            lock (_lock)
            {
                int maxfailcount = 3;
                System.Diagnostics.Debug.Assert(maxfailcount > 1);

                // With maxfailcount 3, the third consecutive failure marks the service unavailable
                // and the first test runs after 5 s, computed as 5 × (3 − 2). Every later failure
                // throws without rescheduling the timer, because IsAvailable is already false.
                if (++_failcount >= maxfailcount)
                {
                    if (IsAvailable)
                    {
                        IsAvailable = false;
                        int backofftimeout = (int)(BackoffBaseTime * (_failcount - (maxfailcount - 1)));
                        _backofftimer.Change(backofftimeout * 1000, Timeout.Infinite);
                    }
                    throw new ServiceUnavailableException();
                }
            }

            // Callers only rely on a non-zero return meaning the request may be retried.
            return 1; // any non-zero
        }

        /// <summary>
        /// Call from derived class on success. This resets accumulated failures and also indicates
        /// availability of the service.
        /// </summary>
        public void OnRequestSucceeded()
        {
            lock (_lock)
            {
                // Does not stop a pending back-off timer. If that timer fires, _TestService sees
                // the service as available and does nothing.
                IsAvailable = true;
                _failcount = 0;
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_backofftimer != null)
                    _backofftimer.Dispose();
                _backofftimer = null;
            }
        }

        // called periodically when service is unavailable.
        private void _TestService()
        {
            lock (_lock)
            {
                if (! IsAvailable)
                {
                    if (_cb_testservice())
                        IsAvailable = true;
                    else
                    {
                        // Each failed test increments _failcount, so the delay grows by 5 s per
                        // test and is capped at 300 s. Example: _failcount 3 gives 5 × 2 = 10 s
                        // and leaves the count at 4.
                        int backoff = Math.Min(BackoffBaseTime * (_failcount++ - 1), 60 * 5);
                        if (_backofftimer != null)
                            _backofftimer.Change(backoff * 1000, Timeout.Infinite);
                    }
                }
            }
        }

        // Parameters used when requests to the server fail.
        const int BackoffBaseTime = 5;

        const int SleepBetweenFails = 1;

        
        TestServiceDelegate _cb_testservice;
        System.Threading.Timer _backofftimer;
        bool _isavailable;
        int _failcount;
    }
}
