using System;
using System.IO;
using System.Threading.Tasks;
using Base;
using Sqlite.Kv;
using Sqlite.KvMigration;
using Zalsabex.Broker.Api;
using Zalsabex.BitsManagement;

namespace Zalsabex.Broker
{
    /// <summary>
    /// What a login edge does with the user's database directory.
    /// </summary>
    public enum StorageDecision
    {
        LevelDb,
        Sqlite,
        MigrateThenSqlite,
        Purge,
        Broken,
        StorageUnavailable,
        EngineUnavailable,
    }

    /// <summary>
    /// How a migration's continuation goes on, given the login edges that came while it ran.
    /// </summary>
    public enum AfterMigration
    {
        /// <summary>No later login: open what the migration left.</summary>
        Open,
        /// <summary>The latest login was refused while the migration held the latch: run it again.</summary>
        ReplayLogin,
        /// <summary>A later login is still to run and opens the directory itself.</summary>
        Drop,
    }

    /// <summary>
    /// The migration switch as one login edge reads it: -sqlitestorage forces SQLite, the bit
    /// offers the migration, and a consent the user gave in the directory migrates it.
    /// </summary>
    public sealed class SqliteSwitch
    {
        internal SqliteSwitch(bool forced, bool offered, bool consented)
        {
            Forced = forced;
            Offered = offered;
            Consented = consented;
        }

        public bool Forced { get; }
        public bool Offered { get; }
        public bool Consented { get; }

        public override string ToString() => $"forced={Forced} offered={Offered} consented={Consented}";
    }

    /// <summary>
    /// The broker's side of the LevelDB to SQLite migration: the storage decision at each login
    /// edge, the offer to the user and the consent it records, and the in-app run. The conversion
    /// itself is Sqlite.KvMigration.StoreMigration's.
    /// </summary>
    public static partial class SqliteMigration
    {
        internal const string OfferBit = "zalsabex.broker.sqlite_migration_enabled";

        // Beside the store in the user's database directory, so a purge or a restore takes them too.
        internal const string ConsentFile = "sqlitemigration.consent";
        internal const string FailureFile = "sqlitemigration.failed";

        static volatile string _currentstore;

        public static SqliteSwitch Switch(bool sqlitestorage, string dbdir, bool purgeallpending, Func<bool> offerbit)
        {
            bool offered = (offerbit ?? (() => Bits.Get(OfferBit).GetBool(false)))();
            // A pending purge takes the consent with it, so it does not count.
            bool consented = dbdir != null && !purgeallpending && HasConsent(dbdir);
            var sw = new SqliteSwitch(sqlitestorage, offered, consented);
            Log.WriteInfo("[sqlitemigration] switch for {0}: {1}", dbdir ?? "(no user)", sw);
            return sw;
        }

        /// <summary>
        /// The probe, free-space and engine arguments stand in for the real ones when given; null
        /// takes the real ones.
        /// </summary>
        public static StorageDecision Decide(string dbdir, SqliteSwitch sqliteswitch, bool purgeallpending,
            Func<StorePath, int, string> probe, Func<string, long?> freeSpace, Action loadEngine)
        {
            if (purgeallpending)
                return StorageDecision.Purge;

            switch (StoreMigration.Classify(dbdir, probe, freeSpace, loadEngine))
            {
            case StoreShape.UsableSqlite:
                return StorageDecision.Sqlite;
            case StoreShape.Broken:
                return StorageDecision.Broken;
            case StoreShape.StorageUnavailable:
                return StorageDecision.StorageUnavailable;
            case StoreShape.EngineUnavailable:
                return StorageDecision.EngineUnavailable;
            case StoreShape.LiveLevelDb:
                return _Migrates(dbdir, sqliteswitch) ? StorageDecision.MigrateThenSqlite : StorageDecision.LevelDb;
            case StoreShape.LegacyOnly:
                // The LevelDB open renames the older trees forward; a later edge can migrate them.
                return StorageDecision.LevelDb;
            default:
                // A new store is created on SQLite only under -sqlitestorage.
                return sqliteswitch.Forced ? StorageDecision.Sqlite : StorageDecision.LevelDb;
            }
        }

        static bool _Migrates(string dbdir, SqliteSwitch sqliteswitch)
        {
            if (sqliteswitch.Consented)
                return true;
            if (!sqliteswitch.Forced)
                return false;
            if (File.Exists(Path.Combine(dbdir, FailureFile)))
            {
                Log.WriteWarning("[sqlitemigration] a migration of {0} failed before ({1}); -sqlitestorage does not try it again", dbdir, Path.Combine(dbdir, FailureFile));
                return false;
            }
            return true;
        }

        /// <summary>
        /// The offer for a live LevelDB, or null where there is none to make: the bit is off, a
        /// purge is pending, the user already consented, or the path is too long to migrate.
        /// </summary>
        public static SqliteMigrationOffer Offer(string dbdir, SqliteSwitch sqliteswitch, bool purgeallpending, long? forcedavailable, int? maxpath)
        {
            if (purgeallpending || !sqliteswitch.Offered || sqliteswitch.Consented || !Directory.Exists(StoreMigration.LevelDbPath(dbdir)))
                return null;

            var precheck = StoreMigration.Precheck(dbdir, forcedavailable, maxpath ?? StoreMigration.MaxSqlitePath);
            if (precheck.Verdict == StoreMigration.PrecheckVerdict.PathTooLong)
            {
                Log.WriteWarning("[sqlitemigration] not offering the migration of {0}: {1}", dbdir, precheck.Message);
                return null;
            }

            return new SqliteMigrationOffer
            {
                RequiredBytes = precheck.RequiredBytes < 0 ? null : precheck.RequiredBytes,
                AvailableBytes = precheck.AvailableBytes < 0 ? null : precheck.AvailableBytes,
                IsSpaceSufficient = precheck.Verdict == StoreMigration.PrecheckVerdict.Proceed,
            };
        }

        /// <summary>
        /// The offer after a run that did not complete: the switch is read again, and the run has
        /// taken the consent, so the user is asked again.
        /// </summary>
        public static SqliteMigrationOffer OfferAfterRun(string dbdir, bool sqlitestorage, bool purgeallpending, long? forcedavailable, int? maxpath)
        {
            return Offer(dbdir, Switch(sqlitestorage, dbdir, purgeallpending, null), purgeallpending, forcedavailable, maxpath);
        }

        /// <summary>
        /// Converts the directory's LevelDB in-app. The caller holds the directory's lock.
        /// </summary>
        public static MigrationOutcome Run(string dbdir)
        {
            var conversion = StoreMigration.Convert(dbdir, null, null, PublishSteps.Native);

            // The consent is used up by the run, whatever its end.
            ClearConsent(dbdir);
            if (conversion.Failure == ConversionFailure.SourceFault || conversion.Failure == ConversionFailure.Other)
                _RecordFailure(dbdir, conversion.Message);

            return new MigrationOutcome
            {
                Result = conversion.Result switch
                {
                    ConversionResult.Migrated => MigrationResult.Migrated,
                    ConversionResult.Refused => MigrationResult.Refused,
                    _ => MigrationResult.Failed,
                },
                Message = conversion.Message,
                RequiredBytes = conversion.RequiredBytes,
                AvailableBytes = conversion.AvailableBytes,
                Entries = conversion.Entries,
                Elapsed = conversion.Elapsed,
            };
        }

        public static AfterMigration Continue(int loginedge, int currentedge, int refusedloginedge)
        {
            if (currentedge == loginedge)
                return AfterMigration.Open;
            return refusedloginedge == currentedge ? AfterMigration.ReplayLogin : AfterMigration.Drop;
        }

        public static bool HasConsent(string dbdir) => File.Exists(Path.Combine(dbdir, ConsentFile));

        internal static void WriteConsent(string dbdir)
        {
            File.WriteAllText(Path.Combine(dbdir, ConsentFile), DateTime.UtcNow.ToString("o"));
            Log.WriteInfo("[sqlitemigration] the user consented to migrating {0}; it migrates at the next start", dbdir);
        }

        public static void ClearConsent(string dbdir)
        {
            var file = Path.Combine(dbdir, ConsentFile);
            try
            {
                if (File.Exists(file))
                    File.Delete(file);
            }
            catch (Exception e)
            {
                Log.WriteWarning("[sqlitemigration] could not delete {0}: {1}", file, e.Message);
            }
        }

        internal static void _RecordFailure(string dbdir, string message)
        {
            var file = Path.Combine(dbdir, FailureFile);
            try
            {
                File.WriteAllText(file, DateTime.UtcNow.ToString("o") + " " + (message ?? "the conversion failed"));
            }
            catch (Exception e)
            {
                Log.WriteWarning("[sqlitemigration] could not write {0}: {1}", file, e.Message);
            }
        }

        /// <summary>The user's database directory that is open now; null when none is.</summary>
        public static void SetCurrentStore(string dbdir)
        {
            _currentstore = dbdir;
        }

        /// <summary>
        /// What the migration's precheck says of the open store, for the canary's report. Byte
        /// counts that were not measured are -1.
        /// </summary>
        public sealed class GateReport
        {
            public string Verdict;
            public long LevelDbBytes = -1;
            public long RequiredBytes = -1;
            public long AvailableBytes = -1;
        }

        public static GateReport GateForCurrentStore()
        {
            var dbdir = _currentstore;
            if (dbdir == null)
                return new GateReport { Verdict = "no_store" };
            if (StoreMigration.SqlitePath(dbdir).Exists)
                return new GateReport { Verdict = "sqlite" };
            if (!Directory.Exists(StoreMigration.LevelDbPath(dbdir)))
                return new GateReport { Verdict = "no_leveldb" };

            var precheck = StoreMigration.Precheck(dbdir, null, StoreMigration.MaxSqlitePath);
            return new GateReport
            {
                Verdict = precheck.Verdict switch
                {
                    StoreMigration.PrecheckVerdict.Proceed => "proceed",
                    StoreMigration.PrecheckVerdict.PathTooLong => "path_too_long",
                    _ => "too_little_space",
                },
                LevelDbBytes = precheck.LevelDbBytes,
                RequiredBytes = precheck.RequiredBytes,
                AvailableBytes = precheck.AvailableBytes,
            };
        }

        /// <summary>
        /// The offer that LoadStatus shows for the directory of the current login edge. It is
        /// measured off the calling thread; a Clear, Accept or Decline before it is ready drops it.
        /// A declined directory is not offered again until the next start.
        /// </summary>
        public sealed class OfferSlot
        {
            readonly Action<SqliteMigrationOffer> _publish;
            readonly object _lock = new object();
            int _generation;
            string _dbdir;
            SqliteMigrationOffer _offer;
            string _declined;

            public OfferSlot(Action<SqliteMigrationOffer> publish)
            {
                _publish = publish;
            }

            public void PublishFrom(string dbdir, Func<SqliteMigrationOffer> offer)
            {
                int generation;
                lock (_lock)
                {
                    if (dbdir == _declined)
                        return;
                    generation = ++_generation;
                }

                Task.Run(() =>
                {
                    SqliteMigrationOffer made;
                    try
                    {
                        made = offer();
                    }
                    catch (Exception e)
                    {
                        Log.WriteWarning("[sqlitemigration] could not make the offer for {0}: {1}", dbdir, e);
                        return;
                    }

                    lock (_lock)
                    {
                        if (generation != _generation || made == null)
                            return;
                        _dbdir = dbdir;
                        _offer = made;
                        _publish(made);
                    }
                });
            }

            public void Clear()
            {
                lock (_lock)
                {
                    _Withdraw();
                }
            }

            /// <summary>
            /// Records the user's consent in the offered directory. writeconsent stands in for the
            /// file write when given.
            /// </summary>
            public Status Accept(Action<string> writeconsent)
            {
                lock (_lock)
                {
                    if (_offer == null)
                        return Status.NotAvailable;
                    try
                    {
                        (writeconsent ?? WriteConsent)(_dbdir);
                    }
                    catch (Exception e)
                    {
                        Log.WriteError("[sqlitemigration] could not record the consent in {0}: {1}", _dbdir, e);
                        return Status.UnexpectedError;
                    }
                    _Withdraw();
                    return Status.Success;
                }
            }

            public Status Decline()
            {
                lock (_lock)
                {
                    if (_offer == null)
                        return Status.NotAvailable;
                    Log.WriteInfo("[sqlitemigration] the user declined migrating {0}", _dbdir);
                    _declined = _dbdir;
                    _Withdraw();
                    return Status.Success;
                }
            }

            void _Withdraw()
            {
                _generation++;
                _dbdir = null;
                _offer = null;
                _publish(null);
            }
        }
    }
}
