/*
 * Gathers startup and library-database state into one shared status object whose getters read
 * fields through Read and whose Notify methods post changes and then raise Changed. Each posted
 * action drops repeated values. Most also drop signals once the database is corrupt or its storage
 * unavailable, the halted state, which itself wipes progress flags through ClearProgressForHalt.
 * Startup ends only after transport and local library loading have both stopped. Media modules
 * must be registered before their loading state is reported, and their dictionary is guarded by a
 * lock.
 */
using Zalsabex.Analytics;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Eldelin;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Broker
{
    public class LoadStatus : SharedObject<LoadStatus, MiscThread>, Api.LoadStatus
    {
        public bool IsStartup { get { return Read(self => self._isstartup); } }
        public bool IsTransportLoading { get { return Read(self => self._istransportloading); } }
        /// <summary>
        /// True until NotifyAccountLoaded has run, and afterwards while the local library or any
        /// media module is still loading. For example, account loaded, library done and one module
        /// still loading gives true.
        /// </summary>
        public bool IsLibraryLoading { get { return Read(self => !self._isaccountloaded || self._islocallibraryloading || self._ismedialoading); } }
        public bool IsLibraryLoadFailed { get { return Read(self => self._islibraryloadfailed); } }
        public bool IsLibraryLoadIncompatible { get { return Read(self => self._libraryloadincompatiblereason != 0); } }
        public LibraryLoadIncompatibleReason LibraryLoadIncompatibleReason { get { return Read(self => self._libraryloadincompatiblereason); } }
        public bool IsLibraryUpgradingDatabase { get { return Read(self => self._IsUpgradingShown()); } }
        public bool IsStorageUpgradeLatched { get { return Read(self => self._storageupgrade.IsLatched); } }
        /// <summary>
        /// Corruption hides any upgrade: (false, false, true) gives true, (true, true, true) gives
        /// false.
        /// </summary>
        internal static bool IsUpgradingShown(bool corrupt, bool ladder, bool migration)
        {
            return !corrupt && (ladder || migration);
        }
        /// <summary>
        /// Combines this instance's corruption flag, version-ladder flag and storage latch through
        /// IsUpgradingShown. BeginStorageUpgrade and EndStorageUpgrade compare its value before and
        /// after moving the latch.
        /// </summary>
        private bool _IsUpgradingShown()
        {
            return IsUpgradingShown(_isdatabasecorrupt, _islibraryupgradingdatabase, _storageupgrade.IsLatched);
        }
        public bool IsLibraryCleaningDatabase { get { return Read(self => self._islibrarycleaningdatabase); } }
        public bool IsBackupInProgress { get { return Read(self => self._isbackupinprogress); } }
        public bool IsDatabaseCorrupt { get { return Read(self => self._isdatabasecorrupt); } }
        public bool IsDatabaseStorageUnavailable { get { return Read(self => self._isdatabasestorageunavailable); } }
        public SqliteMigrationOffer SqliteMigrationOffer { get { return Read(self => self._sqlitemigrationoffer); } }

        /// <summary>
        /// Captures the constructing thread's CallingThread; the corruption, storage and backup
        /// notifications post through it instead of through Post.
        /// </summary>
        public LoadStatus(State state)
        {
            _cx = Zalsabex.CallingThread.Current;
        }

        /// <summary>
        /// Unlike the Notify methods, this writes directly rather than posting. Every registered
        /// media module is marked loading, so each one must later report false before
        /// IsLibraryLoading can clear.
        /// </summary>
        internal void SetInitialState()
        {
            WriteBarrier();
         
            lock (_media_modules_lock)
            {
                foreach (var _name in _media_modules.Keys.ToList())
                {
                    _media_modules[_name] = true;
                }

                Debug.WriteInfo("[loadstatus] IsMediaModuleLoading {0}: {1} => {2}",
                    string.Join(",", _media_modules.Keys),
                    _ismedialoading,
                    true);

                _ismedialoading = true;
            }

            _islocallibraryloading = _istransportloading = true;

            Debug.WriteInfo("[loadstatus] IsLocalLibraryLoading {0} => {1}",
                _islocallibraryloading,
                true);

            Debug.WriteInfo("[loadstatus] IsTransportLoading {0} => {1}",
                _istransportloading,
                true);

            OnChanged();
        }

        internal void NotifyIsLibraryCleaningDatabase(bool value)
        {
            Post(() =>
            {
                // Only blank the task label during an active cleaning operation;
                // after startup stops the load label, a later clean must not revert it.
                if (_ishalted)
                    return;

                if (!_islocallibraryloading)
                    return;

                if (_islibrarycleaningdatabase == value)
                    return;

                WriteBarrier();
                Debug.WriteInfo("[loadstatus] IsLibraryCleaningDatabase {0} => {1}",
                    _islibrarycleaningdatabase,
                    value);

                _islibrarycleaningdatabase = value;

                OnChanged();
            });
        }

        internal void BeginStorageUpgrade()
        {
            Post(() =>
            {
                // A second Begin while latched is a no-op, so repeated begins need only one End.
                if (_storageupgrade.IsLatched)
                    return;

                // The latch only changes the reported value when the version ladder
                // isn't already showing, so the event and analytics fire exactly once
                // per episode, at its first edge.
                var _before_upgrading = _IsUpgradingShown();
                WriteBarrier();
                _storageupgrade.Begin();

                // Example: with the version ladder already showing, the value is true before and
                // after, so nothing fires. With the ladder off and the database not corrupt, it
                // goes from false to true, so analytics and Changed fire. When corrupt, both
                // values are false and the latch is set silently.
                if (_before_upgrading == _IsUpgradingShown())
                    return;

                Analytics.EventManager.Instance.Report(new Analytics.Event
                {
                    Type = "core.library.database_upgrade",
                    Properties = { { "kind", "storage_migration" } },
                });

                Debug.WriteInfo("[loadstatus] IsLibraryUpgradingDatabase {0} => {1} (storage migration)",
                    _before_upgrading,
                    true);

                OnChanged();
            });
        }

        internal void EndStorageUpgrade()
        {
            Post(() =>
            {
                // Ending an unlatched upgrade is ignored. No analytics are sent on the falling
                // edge, and Changed fires only if the shown value drops, which it does not while
                // the version ladder is still on.
                if (!_storageupgrade.IsLatched)
                    return;

                var _before_upgrading = _IsUpgradingShown();
                WriteBarrier();
                _storageupgrade.End();

                if (_before_upgrading == _IsUpgradingShown())
                    return;

                Debug.WriteInfo("[loadstatus] IsLibraryUpgradingDatabase {0} => {1} (storage migration done)",
                    _before_upgrading,
                    false);

                OnChanged();
            });
        }

        internal void NotifyIsLibraryUpgradingDatabase(bool value)
        {
            Post(() =>
            {
                // A version-ladder upgrade must not defeat a corrupt-database halt.
                if (_ishalted)
                    return;

                // Only block the load label during the active loading phase; after
                // startup stops it, a later upgrade must not revert
                // the label from its complete state.
                if (!_islocallibraryloading)
                    return;

                if (_islibraryupgradingdatabase == value)
                    return;

                // Analytics go out only on the rising edge, after the halt, phase and duplicate
                // checks have passed.
                if (value)
                {
                    Analytics.EventManager.Instance.Report(new Analytics.Event
                    {
                        Type = "core.library.database_upgrade",
                        Properties = { { "kind", "version" } },
                    });
                }

                WriteBarrier();
                Debug.WriteInfo("[loadstatus] IsLibraryUpgradingDatabase {0} => {1}",
                    _islibraryupgradingdatabase,
                    value);

                _islibraryupgradingdatabase = value;

                OnChanged();
            });
        }

        internal void NotifyIsLibraryLoadIncompatible(DatabaseRefusal refusal)
        {
            LibraryLoadIncompatibleReason _reason;
            // Mapped on the caller's thread, so an unrecognised refusal throws to the caller
            // before anything is posted.
            switch (refusal)
            {
                case DatabaseRefusal.NewerBuild:
                    _reason = LibraryLoadIncompatibleReason.NewerBuild;
                    break;
                case DatabaseRefusal.CannotOpen:
                    _reason = LibraryLoadIncompatibleReason.CannotOpen;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(refusal));
            }

            // A refusal means the library will not load.
            Post(() =>
            {
                if (_ishalted)
                    return;

                // A repeated refusal with the same reason is dropped; a different reason replaces
                // the stored one and reports again.
                if (_reason == _libraryloadincompatiblereason)
                    return;

                WriteBarrier();

                // Upgrade and cleaning flags are cleared so they are not shown alongside the
                // refusal.
                _islibraryupgradingdatabase = false;
                _islibrarycleaningdatabase = false;

                Analytics.EventManager.Instance.Report(new Analytics.Event
                {
                    Type = "core.library.library_load_incompatible",
                    Properties = { { "reason", _reason.ToString() } },
                });

                Debug.WriteWarning("[loadstatus] library database is incompatible with current version: {0}", _reason);

                Debug.WriteInfo("[loadstatus] LibraryLoadIncompatibleReason {0} => {1}",
                    _libraryloadincompatiblereason,
                    _reason);

                _libraryloadincompatiblereason = _reason;

                OnChanged();
            });
        }

        internal void NotifyIsLibraryLoadFailed(bool value)
        {
            Post(() =>
            {
                // A load failure must not clobber the corruption halt.
                if (_ishalted)
                    return;

                if (value == _islibraryloadfailed)
                    return;

                WriteBarrier();

                // Only a failure clears the upgrade and cleaning flags and reports analytics;
                // NotifyIsLibraryLoadFailed(false) just records the flag.
                if (value)
                {
                    _islibraryupgradingdatabase = false;
                    _islibrarycleaningdatabase = false;

                    Analytics.EventManager.Instance.Report(new Analytics.Event
                    {
                        Type = "core.library.load_failed",
                    });

                    Debug.WriteError("[loadstatus] library failed to load");
                }

                Debug.WriteInfo("[loadstatus] IsLibraryLoadFailed {0} => {1}",
                    _islibraryloadfailed,
                    value);

                _islibraryloadfailed = value;

                OnChanged();
            });
        }

        internal void NotifyIsDatabaseCorrupt(bool value)
        {
            _cx.Post(() =>
            {
                // Clearing the flag is not halt-gated, so false is accepted even while halted.
                if (value == _isdatabasecorrupt)
                    return;

                // First halt signal wins: a later storage-unavailable signal
                // must not rewrite why the halt happened.
                if (value && _ishalted)
                {
                    Debug.WriteWarning("[loadstatus] IsDatabaseCorrupt ignored, already halted (corrupt={0} storage_unavailable={1})",
                        _isdatabasecorrupt,
                        _isdatabasestorageunavailable);

                    return;
                }

                WriteBarrier();

                Debug.WriteInfo("[loadstatus] IsDatabaseCorrupt {0} => {1}",
                    _isdatabasecorrupt,
                    value);

                _isdatabasecorrupt = value;

                // ClearProgressForHalt only resets fields; the OnChanged below reports the halt
                // and the wiped progress together.
                if (_isdatabasecorrupt)
                {
                    ClearProgressForHalt();

                    Analytics.EventManager.Instance.Report(new Analytics.Event
                    {
                        Type = "core.database_is_corrupt",
                    });

                    Debug.WriteCritical("[loadstatus] database is corrupt");
                }

                OnChanged();
            });
        }

        internal void NotifyIsDatabaseStorageUnavailable(bool value)
        {
            _cx.Post(() =>
            {
                if (value == _isdatabasestorageunavailable)
                    return;

                // Same first-halt-wins rule as NotifyIsDatabaseCorrupt: if the database is already
                // marked corrupt, storage unavailability is logged and dropped, leaving the
                // recorded cause unchanged.
                if (value && _ishalted)
                {
                    Debug.WriteWarning("[loadstatus] IsDatabaseStorageUnavailable ignored, already halted (corrupt={0} storage_unavailable={1})",
                        _isdatabasecorrupt,
                        _isdatabasestorageunavailable);

                    return;
                }

                WriteBarrier();

                Debug.WriteInfo("[loadstatus] IsDatabaseStorageUnavailable {0} => {1}",
                    _isdatabasestorageunavailable,
                    value);

                _isdatabasestorageunavailable = value;

                if (_isdatabasestorageunavailable)
                {
                    ClearProgressForHalt();

                    Analytics.EventManager.Instance.Report(new Analytics.Event
                    {
                        Type = "core.database_storage_unavailable",
                    });

                    Debug.WriteCritical("[loadstatus] database storage is full or not writable");
                }

                OnChanged();
            });
        }

        internal void NotifySqliteMigrationOffer(SqliteMigrationOffer offer)
        {
            // Not halt-gated: the user may need the offer
            // precisely in the degraded states.
            Post(() =>
            {
                WriteBarrier();

                Debug.WriteInfo("[loadstatus] SqliteMigrationOffer {0} => {1}",
                    _sqlitemigrationoffer != null,
                    offer != null);

                _sqlitemigrationoffer = offer;

                OnChanged();
            });
        }

        /// <summary>
        /// Called only from the two halt setters, inside their posted actions, after the halt flag
        /// is set. It leaves the account flag, media-module entries, storage latch and migration
        /// offer untouched.
        /// </summary>
        private void ClearProgressForHalt()
        {
            // _ishalted gates every later "complete" clear, so after a failed
            // startup the label would be stuck on "Getting ready to play" forever.
            _isstartup = false;
            _istransportloading = false;
            _islocallibraryloading = false;
            _islibraryloadfailed = false;
            _libraryloadincompatiblereason = LibraryLoadIncompatibleReason.Unknown;
            _islibraryupgradingdatabase = false;
            _islibrarycleaningdatabase = false;
            _isbackupinprogress = false;
            _ismedialoading = false;
        }

        internal void NotifyIsBackupInProgress(bool value)
        {
            _cx.Post(() =>
            {
                if (_ishalted)
                    return;

                if (value == _isbackupinprogress)
                    return;

                WriteBarrier();

                Debug.WriteInfo("[loadstatus] IsBackupInProgress {0} => {1}",
                    _isbackupinprogress,
                    value);

                _isbackupinprogress = value;

                // The end of a backup also ends startup, but only once both transport and local
                // library loading have stopped.
                if (!_isbackupinprogress)
                {
                    _islibraryupgradingdatabase = false;
                    _islibrarycleaningdatabase = false;

                    // Example: a backup ends while transport is done but the local library is
                    // still loading. Startup stays on until NotifyIsLibraryLoading(false) ends it.
                    if (!_istransportloading && !_islocallibraryloading && _isstartup)
                    {
                        Debug.WriteInfo("[loadstatus] IsStartup {0} => {1}",
                            _isstartup,
                            false);

                        _isstartup = false;
                    }
                }

                OnChanged();
            });
        }

        /// <summary>
        /// Runs under the lock on the caller's thread and is not posted. TryAdd keeps the existing
        /// value for a duplicate name; a new module starts as loading.
        /// </summary>
        internal void RegisterMediaModule(string name)
        {
            lock (_media_modules_lock)
            {
                _media_modules.TryAdd(name, true);
            }
        }

        internal void NotifyIsMediaModuleLoading(string name, bool value)
        {
            Post(() =>
            {
                lock (_media_modules_lock)
                {
                    if (!_media_modules.ContainsKey(name))
                    {
                        // The exception is thrown inside the posted action, not to the caller of
                        // NotifyIsMediaModuleLoading.
                        throw new InvalidOperationException("notified loading state about an unregistered media module '" + name + "'$");
                    }

                    _media_modules[name] = value;

                    // Media loading is on while any module is loading. A=false, B=true gives true;
                    // when B also reports false, it becomes false and Changed fires.
                    var _all = _media_modules.Values.Any(x => x);
                    Base.Log.WriteInfo($"NotifyIsMediaModuleLoading({name},{value}), _ismedialoading={_ismedialoading} => {_all}");
                    foreach (var val in _media_modules)
                    {
                        Base.Log.WriteInfo($"    {val.Key} => {val.Value}");
                    }

                    if (_ismedialoading != _all)
                    {
                        WriteBarrier();
                        Debug.WriteInfo("[loadstatus] IsMediaModuleLoading {0}: {1} => {2}",
                            string.Join(",", _media_modules.Keys),
                            _ismedialoading,
                            _all);
                        _ismedialoading = _all;
                        OnChanged();
                    }
                }
            });
        }

        internal void NotifyAccountLoaded()
        {
            Post(() =>
            {
                // Account loading is one-way and not halt-gated; repeat calls do nothing.
                if (_isaccountloaded)
                    return;

                WriteBarrier();

                Debug.WriteInfo("[loadstatus] account loading is complete");

                _isaccountloaded = true;

                OnChanged();
            });
        }

        internal void NotifyIsLibraryLoading(bool value)
        {
            Post(() =>
            {
                if (_ishalted)
                    return;

                if (value == _islocallibraryloading)
                    return;

                WriteBarrier();

                Debug.WriteInfo("[loadstatus] IsLocalLibraryLoading {0} => {1}",
                    _islocallibraryloading,
                    value);

                _islocallibraryloading = value;

                // Stopping local library loading also ends upgrade and cleaning, and later
                // notifications of either are then ignored.
                if (!_islocallibraryloading)
                {
                    _islibraryupgradingdatabase = false;
                    _islibrarycleaningdatabase = false;

                    // Startup ends here only if transport loading has already stopped; otherwise
                    // NotifyIsTransportLoading ends it.
                    if (!_istransportloading && _isstartup)
                    {
                        Debug.WriteInfo("[loadstatus] IsStartup {0} => {1}",
                            _isstartup,
                            false);

                        _isstartup = false;
                    }
                }

                OnChanged();
            });
        }

        internal void NotifyIsTransportLoading(bool value)
        {
            Post(() =>
            {
                if (_ishalted)
                    return;

                if (value == _istransportloading)
                    return;

                WriteBarrier();

                Debug.WriteInfo("[loadstatus] IsTransportLoading {0} => {1}",
                    _istransportloading,
                    value);

                _istransportloading = value;

                // Only local library state is checked: any transport change, in either direction,
                // ends startup once local library loading has stopped.
                if (!_islocallibraryloading && _isstartup)
                {
                    Debug.WriteInfo("[loadstatus] IsStartup {0} => {1}",
                        _isstartup,
                        false);

                    _isstartup = false;
                }

                OnChanged();
            });
        }

        protected override LoadStatus Copy()
        {
            // Shallow clone: the media-module dictionary and its lock object are shared with the
            // copy, while the latch struct and flags are copied by value.
            return (LoadStatus)MemberwiseClone();
        }

        public event Action<Api.LoadStatus> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        private void OnChanged()
        {
            // OnChanged follows each set of field writes in the posted actions and in
            // SetInitialState.
            WriteBarrier();
            FireEvent(ChangedEvent, (h) => h(this));
        }

        private static readonly Event<Action<Api.LoadStatus>> ChangedEvent = new Event<Action<Api.LoadStatus>>();

        private readonly CallingThread _cx;

        /// <summary>
        /// Startup, transport and local library start true, so the status reads as loading before
        /// any notification arrives.
        /// </summary>
        private bool _isstartup = true;
        private bool _istransportloading = true;
        private bool _islocallibraryloading = true;
        private bool _ismedialoading;
        private bool _islibraryloadfailed;
        private LibraryLoadIncompatibleReason _libraryloadincompatiblereason;
        private bool _islibraryupgradingdatabase;
        /// <summary>
        /// Mutable struct held in a writable field, so Begin and End change this instance's copy in
        /// place.
        /// </summary>
        private StorageUpgradeLatch _storageupgrade;
        private bool _islibrarycleaningdatabase;
        private bool _isbackupinprogress;
        private bool _isdatabasecorrupt;
        private bool _isdatabasestorageunavailable;
        /// <summary>
        /// Either halt cause counts; most Notify actions return early while it is true.
        /// </summary>
        private bool _ishalted => _isdatabasecorrupt || _isdatabasestorageunavailable;
        private bool _isaccountloaded;
        private readonly object _media_modules_lock = new object();
        /// <summary>
        /// Module name to loading flag; read and written only under _media_modules_lock.
        /// </summary>
        private readonly Dictionary<string, bool> _media_modules = new Dictionary<string, bool>();
        private SqliteMigrationOffer _sqlitemigrationoffer;
    }
}
