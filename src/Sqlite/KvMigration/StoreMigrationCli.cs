/*
 * Converts a data directory's store from the command line: parse the flags, secure the directory's
 * lock, classify the directory, convert it, and report an exit code as text or JSON. Without
 * -lockowner the process takes the StoreLock itself and releases it at the end. With -lockowner,
 * OwnerGuard first checks that the named process is this process's parent, started no later than
 * it, is named in the lock file and still holds that file. It then watches the owner from a
 * background thread and kills this process once the owner exits. The Move step handed to the
 * conversion can pause on a file handshake and re-checks the owner before each move, so a vanished
 * owner becomes exit 26 instead of a rename. Execute turns any exception into exit 31 and disposes
 * the lock or guard it took.
 */
using System.Diagnostics;
using System.Globalization;
using Base;
using Zalsabex.Broker;
using Zalsabex.Kv;
using Sqlite.Kv;

namespace Sqlite.KvMigration
{
    /// <summary>
    /// Parsed flags. TryParse never sets LoadEngine or OwnerGuard. When a caller sets OwnerGuard,
    /// Execute uses it instead of building a real guard, and LoadEngine is passed through to
    /// StoreMigration.
    /// </summary>
    internal sealed class CliOptions
    {
        public string DataDir;
        public int? LockOwner;
        public long? SimulateLowDisk;
        public int? MaxPath;
        public bool Json;
        public bool Help;
        public System.Action LoadEngine;
        public IOwnerGuard OwnerGuard;
    }

    /// <summary>
    /// What Main reports. Exit becomes the process exit code, and the byte and entry counts are
    /// copied from the conversion outcome, so they stay zero when the run stops before converting.
    /// </summary>
    internal sealed class CliResult
    {
        public MigrateExit Exit;
        public string Message;
        public long RequiredBytes;
        public long AvailableBytes;
        public long Entries;
    }

    /// <summary>
    /// The numeric values are the process exit codes and match the table in Usage. Main returns the
    /// integer directly.
    /// </summary>
    internal enum MigrateExit
    {
        Migrated = 0,
        Usage = 2,
        NothingToConvert = 10,
        TooLittleSpace = 20,
        PathTooLong = 21,
        InterruptedVacuum = 22,
        Locked = 23,
        Broken = 24,
        NewerVersion = 25,
        OwnerGone = 26,
        SourceFault = 30,
        Other = 31
    }

    /// <summary>
    /// Begin returns null when the run may go on, or a finished result to stop with. OwnerPresent
    /// is asked again during the conversion, and Dispose ends whatever Begin started.
    /// </summary>
    internal interface IOwnerGuard : IDisposable
    {
        CliResult Begin();
        bool OwnerPresent();
    }

    internal sealed class OwnerGuard : IOwnerGuard
    {
        public OwnerGuard(string dbdir, int owner) : this(dbdir, owner, null, null) { }

        /// <summary>
        /// When given, parentid and selfstart replace the parent-id and start-time lookups, so the
        /// checks in Begin can be driven without real processes.
        /// </summary>
        internal OwnerGuard(string dbdir, int owner, Func<int> parentid, Func<DateTime> selfstart)
        {
            _lockpath = Path.Combine(dbdir, StoreLock.FileName);
            _owner = owner;
            _parentid = parentid ?? ParentProcessId;
            _selfstart = selfstart ?? SelfStart;
        }

        internal const string NoDeathSignalVariable = "RALDAVEL_NO_DEATHSIG";

        private readonly string _lockpath;
        private readonly int _owner;
        private Thread _watcher;
        private const int ERROR_SHARING_VIOLATION = 32;
        private const int ERROR_LOCK_VIOLATION = 33;
        private Process _ownerprocess;
        private readonly Func<int> _parentid;
        private readonly Func<DateTime> _selfstart;
        private static readonly TimeSpan s_ownerpoll = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Used only to read the parent process id. Information class 0 fills
        /// PROCESS_BASIC_INFORMATION.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(nint process, int informationclass,
            ref PROCESS_BASIC_INFORMATION information, int length, out int returned);

        /// <summary>
        /// Once set, the watcher's Wait returns true at once and the loop ends without waiting out
        /// the rest of the poll interval.
        /// </summary>
        private readonly ManualResetEventSlim _released = new();

        private static CliResult Stop(MigrateExit exit, string message) => new()
        {
            Exit = exit,
            Message = message
        };

        /// <summary>
        /// Polls the owner once per second until released, and kills this whole process if the
        /// owner has exited, so the conversion cannot outlive the process holding the lock. Because
        /// the thread is a background thread, it does not keep the process alive by itself.
        /// </summary>
        private void _WatchOwner()
        {
            _watcher = new Thread(() =>
            {
                while (!_released.Wait(s_ownerpoll))
                {
                    if (!_OwnerAlive())
                    {
                        Log.WriteError("[sqlitemigration] the lock owner {0} is gone; stopping", _owner);
                        using var self = Process.GetCurrentProcess();
                        self.Kill();
                    }
                }
            })
            {
                IsBackground = true,
                Name = "owner watch"
            };
            _watcher.Start();
        }

        /// <summary>
        /// The event is set before Join so the loop wakes and ends. This also works when Begin
        /// never started a watcher, since _watcher is then null.
        /// </summary>
        private void _StopWatching()
        {
            _released.Set();
            _watcher?.Join();
            _watcher = null;
        }

        private static DateTime SelfStart()
        {
            using var self = Process.GetCurrentProcess();
            return self.StartTime;
        }

        /// <summary>
        /// Returns exit 26 when the owner cannot be opened or is not this process's parent, and
        /// exit 23 when the lock file check fails. Only when every check passes does it start the
        /// watcher and return null.
        /// </summary>
        public CliResult Begin()
        {
            bool genuine;
            try
            {
                _ownerprocess = Process.GetProcessById(_owner);
                // Reading SafeHandle opens the process now, so a missing or inaccessible owner
                // fails inside this try rather than later in _OwnerAlive.
                _ = _ownerprocess.SafeHandle;
                // The owner must be the direct parent and must have started no later than this
                // process. A process id reused by a process started after this one fails the
                // start-time test.
                genuine = _parentid() == _owner && _ownerprocess.StartTime <= _selfstart();
            }
            catch (Exception e) when (e is ArgumentException or InvalidOperationException or System.ComponentModel.Win32Exception)
            {
                return Stop(MigrateExit.OwnerGone, $"could not open the lock owner {_owner}: {e.Message}");
            }
            if (!genuine)
            {
                return Stop(MigrateExit.OwnerGone, $"the parent is not the lock owner {_owner}");
            }
            var failure = HolderFailure();
            if (failure != null)
            {
                return Stop(MigrateExit.Locked, failure);
            }
            _WatchOwner();
            return null;
        }

        /// <summary>
        /// _ownerprocess is set only by Begin, so this and OwnerPresent need a successful Begin
        /// first.
        /// </summary>
        private bool _OwnerAlive() => !_ownerprocess.HasExited;

        /// <summary>
        /// Both the process and the held lock file must still be present. A live owner that
        /// released the lock counts as gone.
        /// </summary>
        public bool OwnerPresent() => _OwnerAlive() && HolderFailure() == null;

        /// <summary>
        /// Joins the watcher before disposing the process, so the watcher never reads a disposed
        /// _ownerprocess.
        /// </summary>
        public void Dispose()
        {
            _StopWatching();
            _ownerprocess?.Dispose();
            _ownerprocess = null;
        }

        /// <summary>
        /// Returns -1 when the query fails, which never equals an owner, since TryParse accepts
        /// only ids above zero.
        /// </summary>
        private static int ParentProcessId()
        {
            var pbi = new PROCESS_BASIC_INFORMATION();
            int returned;
            using var self = Process.GetCurrentProcess();
            var code = NtQueryInformationProcess(self.Handle, 0, ref pbi, System.Runtime.InteropServices.Marshal.SizeOf<PROCESS_BASIC_INFORMATION>(), out returned);
            return code == 0 ? pbi.InheritedFromUniqueProcessId.ToInt32() : -1;
        }

        /// <summary>
        /// Returns null when the lock file names the owner and is held open; otherwise it returns a
        /// message. The read must allow ReadWrite sharing because StoreLock keeps the file open for
        /// writing.
        /// </summary>
        private string HolderFailure()
        {
            string text;
            try
            {
                using var stream = new FileStream(_lockpath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using var reader = new StreamReader(stream);
                text = reader.ReadToEnd();
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                return $"could not read {_lockpath} to find its holder: {e.Message}";
            }
            int named;
            // NumberStyles.None after Trim accepts only plain digits, so an empty file or text
            // like "+12" counts as naming someone else. For example, "4120\r\n" trims to 4120 and
            // matches owner 4120.
            if (!int.TryParse(text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out named) || named != _owner)
            {
                return $"{_lockpath} does not name the lock owner {_owner}";
            }
            try
            {
                // Opening for write succeeds only when nobody holds the file open against writers.
                // Success therefore means the lock is free, and disposing the probe lets go of the
                // file at once.
                using var probe = new FileStream(_lockpath, FileMode.Open, FileAccess.Write, FileShare.Read);
                return $"nobody holds {_lockpath}";
            }
            catch (IOException e) when ((e.HResult & 0xFFFF) is ERROR_SHARING_VIOLATION or ERROR_LOCK_VIOLATION)
            {
                // A sharing or lock violation on the write probe means the file is held open,
                // which is the state wanted.
                return null;
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                return $"could not probe {_lockpath}: {e.Message}";
            }
        }

        /// <summary>
        /// The layout must match the native structure field for field because it is passed by
        /// reference. Only InheritedFromUniqueProcessId is read.
        /// </summary>
        private struct PROCESS_BASIC_INFORMATION
        {
            public nint ExitStatus;
            public nint PebBaseAddress;
            public nint AffinityMask;
            public nint BasePriority;
            public nint UniqueProcessId;
            public nint InheritedFromUniqueProcessId;
        }
    }

    public static class StoreMigrationCli
    {
        private const string Usage = @"RaldaVel -datadir=<dir> [-lockowner=<pid>] [-simulatelowdisk=<bytes>] [-maxpath=<n>] [-json] [-help]

Converts the LevelDB store in a data directory to SQLite, with the same result as the broker's own sequence.
Without -lockowner it takes the data directory's lock itself. With -lockowner the parent holds it.

exit: 0 migrated  2 usage  10 nothing to convert  20 too little space  21 path too long  22 interrupted vacuum
      23 locked  24 broken  25 newer version  26 owner gone  30 source fault  31 other
Under 26 the store can already be published beside a live LevelDB, so the caller must classify the directory again.
";

        /// <summary>
        /// Holds a file path that Pause waits on before each move.
        /// </summary>
        internal const string PauseVariable = "RALDAVEL_PAUSE";

        private static readonly TimeSpan s_pauseLimit = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Parse errors and -help both return 2: errors go to stderr and help goes to stdout.
        /// Otherwise the log is flushed before the single result line is written.
        /// </summary>
        public static int Main(string[] args, TextWriter stdout, TextWriter stderr)
        {
            CliOptions options;
            string error;
            if (!TryParse(args, out options, out error))
            {
                stderr.WriteLine("RaldaVel: " + error);
                stderr.Write(Usage);
                return 2;
            }
            if (options.Help)
            {
                stdout.Write(Usage);
                return 2;
            }
            var result = Execute(options);
            Log.Flush();
            if (options.Json)
            {
                stdout.WriteLine(ToJson(result));
            }
            else
            {
                // For example, TooLittleSpace with message m prints "RaldaVel: exit 20
                // TooLittleSpace: m".
                stdout.WriteLine($"RaldaVel: exit {(int)result.Exit} {result.Exit}" + (result.Message == null ? "" : ": " + result.Message));
            }
            return (int)result.Exit;
        }

        /// <summary>
        /// Writes one UTF-8 JSON object with the same fields as the text line, plus the counts. A
        /// null Message is written as JSON null.
        /// </summary>
        private static string ToJson(CliResult r)
        {
            using var ms = new MemoryStream();
            using var w = new System.Text.Json.Utf8JsonWriter(ms, default);
            w.WriteStartObject();
            w.WriteNumber("exit", (int)r.Exit);
            w.WriteString("result", r.Exit.ToString());
            w.WriteString("message", r.Message);
            w.WriteNumber("requiredBytes", r.RequiredBytes);
            w.WriteNumber("availableBytes", r.AvailableBytes);
            w.WriteNumber("entries", r.Entries);
            w.WriteEndObject();
            // Flushes so the buffered bytes reach the stream before ToArray reads it.
            w.Flush();
            return System.Text.Encoding.UTF8.GetString(ms.ToArray());
        }

        /// <summary>
        /// Each argument splits at its first '='. A flag without one gets a null value, which fails
        /// every numeric parse. A repeated flag overwrites the earlier one, and -json and -help
        /// ignore any value.
        /// </summary>
        internal static bool TryParse(string[] args, out CliOptions options, out string error)
        {
            options = new CliOptions();
            error = null;
            foreach (var arg in args)
            {
                var eq = arg.IndexOf('=');
                var name = eq < 0 ? arg : arg.Substring(0, eq);
                var value = eq < 0 ? null : arg.Substring(eq + 1);
                switch (name)
                {
                    case "-datadir":
                        if (string.IsNullOrEmpty(value)) { error = "-datadir needs a directory"; return false; }
                        options.DataDir = value;
                        break;
                    case "-lockowner":
                        int owner;
                        // NumberStyles.None rejects signs and spaces, and zero is refused too, so
                        // the id is always positive.
                        if (!int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out owner) || owner <= 0)
                        {
                            error = "-lockowner needs a process id";
                            return false;
                        }
                        options.LockOwner = owner;
                        break;
                    case "-simulatelowdisk":
                        long bytes;
                        // Any non-negative whole number is accepted, including zero.
                        if (!long.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out bytes))
                        {
                            error = "-simulatelowdisk needs a number of bytes";
                            return false;
                        }
                        options.SimulateLowDisk = bytes;
                        break;
                    case "-maxpath":
                        int limit;
                        if (!int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out limit))
                        {
                            error = "-maxpath needs a number";
                            return false;
                        }
                        options.MaxPath = limit;
                        break;
                    case "-json":
                        options.Json = true;
                        break;
                    case "-help":
                        options.Help = true;
                        break;
                    default:
                        error = "unknown flag " + arg;
                        return false;
                }
            }
            // -datadir may be left out only together with -help.
            if (!options.Help && options.DataDir == null)
            {
                error = "-datadir is required";
                return false;
            }
            return true;
        }

        private static CliResult Stop(MigrateExit exit, string message = null) => new()
        {
            Exit = exit,
            Message = message
        };

        /// <summary>
        /// Holds either the guard or its own StoreLock for the whole Migrate call. The finally
        /// disposes whichever was taken, even when Migrate throws.
        /// </summary>
        internal static CliResult Execute(CliOptions o)
        {
            var dir = o.DataDir;
            StoreLock held = null;
            IOwnerGuard guard = null;
            try
            {
                if (o.LockOwner != null)
                {
                    int owner = (int)o.LockOwner;
                    // A guard supplied in the options replaces the real one.
                    guard = o.OwnerGuard ?? new OwnerGuard(dir, owner);
                    var refused = guard.Begin();
                    if (refused != null)
                    {
                        return refused;
                    }
                }
                else
                {
                    try
                    {
                        held = StoreLock.Acquire(dir);
                    }
                    catch (StoreLockException e)
                    {
                        // An exception reporting unavailable storage gives exit 31. Any other lock
                        // refusal, including one held by this process, gives exit 23.
                        return Stop(e.IsStorageUnavailable ? MigrateExit.Other : MigrateExit.Locked, e.Message);
                    }
                }
                return Migrate(o, guard);
            }
            catch (Exception e)
            {
                Log.WriteError("[sqlitemigration] FAILED: " + e);
                return Stop(MigrateExit.Other, e.Message);
            }
            finally
            {
                held?.Dispose();
                guard?.Dispose();
            }
        }

        /// <summary>
        /// Classifies the directory and stops early for every shape except LiveLevelDb and
        /// LegacyOnly. It brings LegacyOnly to LiveLevelDb, converts, and maps the outcome to an
        /// exit, with a vanished owner taking priority over any failure.
        /// </summary>
        private static CliResult Migrate(CliOptions o, IOwnerGuard guard)
        {
            var dir = o.DataDir;
            var shape = StoreMigration.Classify(dir, null, null, o.LoadEngine);
            // The engine must load before either convertible shape goes on; the other shapes are
            // reported without it.
            if ((shape == StoreShape.LiveLevelDb || shape == StoreShape.LegacyOnly) && !StoreMigration.EngineLoads(o.LoadEngine))
            {
                return Stop(MigrateExit.Other, "the SQLite engine did not load");
            }
            // LiveLevelDb has no case, so it leaves the switch and goes straight to conversion.
            switch (shape)
            {
                case StoreShape.UsableSqlite:
                    StoreMigration.FreezeStaleLevelDb(dir);
                    return Stop(MigrateExit.NothingToConvert);
                case StoreShape.Broken:
                    return Stop(MigrateExit.Broken);
                case StoreShape.StorageUnavailable:
                    return Stop(MigrateExit.Other, "the disk that holds " + StoreMigration.SqlitePath(dir).MainFile + " is full or cannot be written");
                case StoreShape.EngineUnavailable:
                    return Stop(MigrateExit.Other, "the SQLite engine did not load");
                case StoreShape.Empty:
                    return Stop(MigrateExit.NothingToConvert);
                // Order matters here: the version check, then the vacuum check, then
                // MigrateToV4IfNeeded. The directory must then classify as LiveLevelDb; otherwise
                // exit 31 names the shape found.
                case StoreShape.LegacyOnly:
                {
                    try
                    {
                        StoreMigration.CheckValidDatabaseVersion(dir);
                    }
                    catch (IncompatibleDatabaseVersionException e)
                    {
                        return Stop(MigrateExit.NewerVersion, e.Message);
                    }
                    try
                    {
                        StoreMigration.RefuseIfInterruptedVacuum(dir);
                    }
                    catch (StorageOpenRefusedException e)
                    {
                        return Stop(MigrateExit.InterruptedVacuum, e.Message);
                    }
                    StoreMigration.MigrateToV4IfNeeded(dir);
                    var after = StoreMigration.Classify(dir, null, null, null);
                    if (after != StoreShape.LiveLevelDb)
                    {
                        return Stop(MigrateExit.Other, $"the directory is {after} after the renames");
                    }
                    break;
                }
            }
            // Set only by CheckOwner when OwnerPresent is false. Once set, the exit is 26 whatever
            // Convert reported.
            var ownergone = false;
            var native = Sqlite.Kv.PublishSteps.Native;
            // Copies the native steps but wraps Move, so each move first runs Pause and, with a
            // guard, re-checks the owner. A gone owner throws PublishAbandonedException, so that
            // move never happens.
            var steps = new Sqlite.Kv.PublishSteps
            {
                FsyncFile = native.FsyncFile,
                FsyncDirectory = native.FsyncDirectory,
                Retry = native.Retry,
                Move = (from, to) =>
                {
                    Pause();
                    if (guard != null && !CheckOwner())
                    {
                        throw new PublishAbandonedException("the lock owner is gone, so the rename did not happen");
                    }
                    native.Move(from, to);
                }
            };

            // Reached only with a guard: Move tests guard before calling it, and Convert receives
            // it only when guard is not null.
            bool CheckOwner()
            {
                if (guard.OwnerPresent())
                {
                    return true;
                }
                ownergone = true;
                return false;
            }

            var outcome = StoreMigration.Convert(dir, o.SimulateLowDisk, o.MaxPath, steps, guard == null ? null : (Func<bool>)CheckOwner);
            // A failed conversion gets one more owner check, so an owner that vanished without any
            // check seeing it still turns the result into 26.
            if (guard != null && outcome.Failure != ConversionFailure.None && !ownergone)
            {
                CheckOwner();
            }
            var result = new CliResult
            {
                Message = outcome.Message,
                RequiredBytes = outcome.RequiredBytes,
                AvailableBytes = outcome.AvailableBytes,
                Entries = outcome.Entries
            };
            // For example, SourceLocked with the owner present gives 23, and the same with the
            // owner gone gives 26. Abandoned and Other both give 31.
            result.Exit = ownergone ? MigrateExit.OwnerGone : outcome.Failure switch
            {
                ConversionFailure.None => MigrateExit.Migrated,
                ConversionFailure.TooLittleSpace => MigrateExit.TooLittleSpace,
                ConversionFailure.PathTooLong => MigrateExit.PathTooLong,
                ConversionFailure.SourceFault => MigrateExit.SourceFault,
                ConversionFailure.SourceLocked => MigrateExit.Locked,
                ConversionFailure.Abandoned => MigrateExit.Other,
                ConversionFailure.Other => MigrateExit.Other,
                _ => throw new ArgumentOutOfRangeException(nameof(outcome.Failure), outcome.Failure, null)
            };
            return result;
        }

        /// <summary>
        /// With the variable unset or empty, returns at once. Otherwise it writes an empty path +
        /// ".waiting" file, then polls every 20 ms until a file at path exists, and throws
        /// TimeoutException after 60 seconds.
        /// </summary>
        private static void Pause()
        {
            var path = Environment.GetEnvironmentVariable(PauseVariable);
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            File.WriteAllText(path + ".waiting", "");
            var limit = DateTime.UtcNow + s_pauseLimit;
            while (!File.Exists(path))
            {
                if (DateTime.UtcNow > limit)
                {
                    throw new TimeoutException($"nothing released {path} in {s_pauseLimit.TotalSeconds} seconds");
                }
                Thread.Sleep(20);
            }
        }
    }
}
