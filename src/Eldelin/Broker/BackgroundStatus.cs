/*
 * Keeps observable progress state for background jobs in two forms: a generic base that each
 * concrete status type derives from with itself as T, and an import status that keeps running item
 * counts adjusted by deltas. Every mutator wraps its changes in Post, calls WriteBarrier(false)
 * before writing fields, and ends by raising Changed. Every getter goes through Read with a lambda
 * over the instance. Both classes start with IsInitializing true, and Initialized clears it. The
 * import status also gathers finished batches into an ImportsCompleted event that fires at most
 * once per 30-second window.
 */
using System;
using Eldelin.Broker.Api;
using Eldelin.Concurrency;

namespace Eldelin.Broker
{

    /// <summary>
    /// T must be the deriving class itself so Copy can cast its clone back to T; the fields below
    /// are read only through Read and written only inside posted delegates.
    /// </summary>
    public class BackgroundStatus<T> : SharedObject<T, MiscThread>, BackgroundStatusWithProgress where T : BackgroundStatus<T>
    {
        private bool _isworking;
        private int _totalitems;
        private int _completeditems;
        private bool _isstalledonnetwork;
        private bool _isinitializing = true;

        
        protected override T Copy()
        {
            // Shallow field-by-field clone cast to T, so the instance must actually be of type T,
            // as it is for the status classes that pass themselves as T.
            return (T)MemberwiseClone();
        }


        public bool IsWorking
        {
            get { return Read(self => self._isworking); }
        }

        public bool IsInitializing
        {
            get { return Read(self => self._isinitializing); }
        }

        public void Initialized()
        {
            Post(delegate
            {
                // Only the first call changes anything and raises Changed; any later call does
                // nothing.
                if (_isinitializing)
                {
                    WriteBarrier(false);

                    _isinitializing = false;

                    OnChanged();
                }
            });
        }

        public void Update(bool isworking, bool? isstalledonnetwork = null)
        {
            Post(delegate
                {
                    WriteBarrier(false);

                    _isworking = isworking;
                    // Null leaves the stall flag as it was, so a caller can report its work state
                    // without touching the flag.
                    if (isstalledonnetwork != null)
                    {
                        _isstalledonnetwork = isstalledonnetwork.Value;
                    }
                    OnChanged();
                });
        }

        public int TotalItems
        {
            get { return Read(self => self._totalitems); }
        }

        public int CompletedItems
        {
            get { return Read(self => self._completeditems); }
        }

        public bool IsStalledOnNetwork
        {
            get { return Read(self => self._isstalledonnetwork); }
        }

        public void Update(int totalitems, int completeditems, bool? isstalledonnetwork = null)
        {
            Post(delegate
                {
                    WriteBarrier(false);

                    _totalitems = totalitems;
                    _completeditems = completeditems;

                    if (isstalledonnetwork != null)
                    {
                        _isstalledonnetwork = isstalledonnetwork.Value;
                    }

                    // IsWorking comes from the items still remaining, set through the bool
                    // overload, which posts again and raises Changed; for example 10 total and 4
                    // completed gives true, and 5 and 5 gives false. The stall flag is not passed
                    // on, so that overload keeps the value set above.
                    Update(totalitems - completeditems > 0);
                });
        }

        /// <summary>
        /// Static key for the Changed handlers; because it is a static field of a generic class
        /// there is one for each closed type T.
        /// </summary>
        private static Event<Action<BackgroundStatus>> ChangedEvent =
            new Event<Action<BackgroundStatus>>();

        public event Action<BackgroundStatus> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        protected void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }
    }

    /// <summary>
    /// Same pattern as the generic base but written out separately, with counts kept as running
    /// totals.
    /// </summary>
    public class ImportStatus : SharedObject<ImportStatus, MiscThread>, Api.ImportStatus, BackgroundStatus
    {
        private static readonly TimeSpan NotifyInterval = TimeSpan.FromSeconds(30);

        private static Event<Action<Api.ImportStatus, int>> ImportsCompletedEvent =
            new Event<Action<Api.ImportStatus, int>>();

        private bool _isworking;

        private int _totalitems;
        private int _importeditems;
        private int _identifieditems;

        private bool _isstalledonnetwork;
        private bool _isinitializing = true;

        /// <summary>
        /// Time of the last ImportsCompleted, null until the first one; _pending_notify_items adds
        /// up finished items not yet reported.
        /// </summary>
        private DateTime? _lastnotify;
        private int _pending_notify_items;

        /// <summary>
        /// Incremented each time a delayed report is scheduled, so only the newest timer acts.
        /// </summary>
        private int _seq;

        protected override ImportStatus Copy()
        {
            return (ImportStatus)MemberwiseClone();
        }

        public void Initialized()
        {
            Post(delegate
            {
                if (_isinitializing)
                {
                    WriteBarrier(false);

                    _isinitializing = false;

                    OnChanged();
                }
            });
        }

        public bool IsWorking
        {
            get { return Read(self => self._isworking); }
        }

        public bool IsInitializing
        {
            get { return Read(self => self._isinitializing); }
        }

        public int TotalItems
        {
            get { return Read(self => self._totalitems); }
        }

        public int ImportedItems
        {
            get { return Read(self => self._importeditems); }
        }

        public int IdentifiedItems
        {
            get { return Read(self => self._identifieditems); }
        }

        public bool IsStalledOnNetwork
        {
            get { return Read(self => self._isstalledonnetwork); }
        }

        public void Update(int? addeditems = null,
                           int? removeditems = null,
                           int? importeditems = null,
                           int? identifieditems = null,
                           bool? isstalledonnetwork = null)
        {
            Post(delegate
                 {
                     WriteBarrier(false);

                     // Arguments are deltas, not absolute values: added minus removed adjusts the
                     // total, and null counts as zero.
                     _totalitems += (addeditems ?? 0) - (removeditems ?? 0);
                     _importeditems += importeditems ?? 0;
                     _identifieditems += identifieditems ?? 0;
                     _isstalledonnetwork = isstalledonnetwork ?? _isstalledonnetwork;

                     // A batch is finished once imported and identified have both caught up with
                     // total, for example 3 added in one call, then 3 imported and 3 identified in
                     // another. This also holds when all three are zero, so a call with nothing
                     // pending still reaches _MaybeNotifyCompleted with nothing added.
                     if (_totalitems == _importeditems && _totalitems == _identifieditems)
                     {
                         _pending_notify_items += _totalitems;

                         _MaybeNotifyCompleted();

                         _totalitems = _identifieditems = _importeditems = 0;
                     }

                     // After the reset above this is false; otherwise it stays true while either
                     // count is behind the total.
                     _isworking = (_importeditems != _totalitems || _identifieditems != _totalitems);

                     // When the command line has an exitafterimport value, the process exits with
                     // code 0 as soon as imports are idle, before Changed is raised.
                     if (_isworking == false && Zalsabex.CommandLine.Get("exitafterimport") != null)
                     {
                         Base.Utils.Exit(0);
                     }

                     OnChanged();
                 });
        }

        private void _MaybeNotifyCompleted()
        {
            var now = Base.RealTime.UtcNow;
            // Reports at once if nothing was reported yet or more than 30 seconds have passed;
            // otherwise the pending count keeps growing until a timer retries.
            if (_lastnotify == null || now - _lastnotify.Value > NotifyInterval)
            {
                Debug.WriteInfo("[importstatus] notifying {0} imports completed", _pending_notify_items);

                OnImportsCompleted(_pending_notify_items);

                _pending_notify_items = 0;
                _lastnotify = now;
            }
            else
            {
                // Example: last report at 0s, completions at 10s and 15s schedule timers 20s and
                // 15s ahead, both due at 30s; the first finds a stale seq and does nothing, and
                // the second retries and reports the summed count once more than 30 seconds have
                // passed.
                var seq = ++_seq;

                // The delay is the time left until 30 seconds after the last report.
                CallingThread.Current.AddOneShotTimer(_lastnotify.Value + NotifyInterval - now,
                                                      delegate
                                                          {
                                                              if (seq == _seq)
                                                              {
                                                                  _MaybeNotifyCompleted();
                                                              }
                                                          });
            }
        }

        public event Action<Api.ImportStatus, int> ImportsCompleted
        {
            add { AddHandler(ImportsCompletedEvent, value); }
            remove { RemoveHandler(ImportsCompletedEvent, value); }
        }

        protected void OnImportsCompleted(int num)
        {
            // Handlers get this status and the number of items finished since the previous report.
            FireEvent(ImportsCompletedEvent, h => h(this, num));
        }

        private static Event<Action<BackgroundStatus>> ChangedEvent =
            new Event<Action<BackgroundStatus>>();

        public event Action<BackgroundStatus> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        protected void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }
    }

}
