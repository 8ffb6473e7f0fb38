using System.Globalization;
using Base;
using Zalsabex.Broker;
using Zalsabex.Kv;
using Sqlite.Declaration.Emit;
using Sqlite.Kv;
using Sqlite.KvConvert;
using Sqlite.Schema;
using static System.OperatingSystem;

namespace Sqlite.KvMigration;

// Migrates a LevelDB instance store under the SQLite engine. The migrate reads the source by
// iteration and writes no byte of it, and a conversion that does not finish deletes the file
// it opened.
internal static partial class StoreMigration
{
	/// <summary>
	/// The version in the LevelDB directory name; CheckValidDatabaseVersion refuses any broker_N.db
	/// with a larger N.
	/// </summary>
	internal const int CurrentLevelDbVersion = 4;

	internal const string EngineFailed = "the SQLite engine did not load";

	/// <summary>
	/// With version 4 the directory is "broker_4.db" under dbdir.
	/// </summary>
	public static string LevelDbPath(string dbdir) => Path.Combine(dbdir, $"broker_{CurrentLevelDbVersion}.db");

	// The version set the chain verifies from, in version order, ending at the release.
	internal static SchemaDefinition[] StorageChain() => DdlEmitter.StorageChain(Sqlite.Kv.Database.KvSchemaV1);

	/// <summary>
	/// Each call builds the whole chain again and reads its last entry, so this is the version the
	/// newest schema in the chain declares.
	/// </summary>
	internal static int KnownStorageVersion => StorageChain()[^1].Version;

	public static StorePath SqlitePath(string dbdir) => new(Path.Combine(dbdir, "broker_5.sqlite"));
	public static StorePath TempPath(string dbdir) => new(SqlitePath(dbdir).MainFile + ".tmp");

	// The renamed-out original.
	public static string FrozenLevelDbPath(string dbdir) => LevelDbPath(dbdir) + ".bak";

	// -- Probing ---------------------------------------------------------------------------------------------

	static SqliteProbe _ProbeSqlite(StorePath path, Func<StorePath, int, string> probe, Func<string, long?> freeSpace)
	{
		// The probe's return value is unused; only a StorageOpenRefusedException decides the
		// outcome, and any other exception propagates to the caller.
		try
		{
			probe(path, KnownStorageVersion);
			return SqliteProbe.Usable;
		}
		catch (StorageOpenRefusedException e)
		{
			Log.WriteWarning("[sqlitemigration] {0} is not usable: {1}", path.MainFile, e.Message);
			// The directory of a bare file name is "", which IsSqliteDirectoryGone treats as
			// present.
			return IsSqliteStorageUnavailable(e.InnerException, Path.GetDirectoryName(path.MainFile), freeSpace)
				? SqliteProbe.StorageUnavailable : SqliteProbe.Unusable;
		}
	}

	// Whether a probe refusal says the storage itself is unavailable rather than the file being
	// unusable: a hardware fault, or a fault that needs a restart where the directory is gone
	// or fails its check.
	internal static bool IsSqliteStorageUnavailable(Exception e, string dir, Func<string, long?> freeSpace)
		=> StorageErrors.Classify(e) switch
		{
			SqliteFailure.StorageUnavailable => true,
			SqliteFailure.CheckTheDisk =>
				IsSqliteDirectoryGone(dir) || LevelDb.Exception.CheckDirectory(dir, freeSpace) != LevelDb.Exception.StorageVerdict.Available,
			_ => false,
		};

	// Empty and null are NOT gone: a file in the current directory has "" as its directory.
	static bool IsSqliteDirectoryGone(string dir)
		=> !string.IsNullOrEmpty(dir) && !Directory.Exists(dir);

	// Load the engine so that a load that fails is logged and reported as false rather than thrown.
	internal static bool EngineLoads(Action loadEngine = null)
	{
		// The default loads the real engine; callers pass loadEngine to stand in for it.
		try { (loadEngine ?? SqliteEngine.EnsureLoaded)(); return true; }
		catch (Exception e)
		{
			Log.WriteError("[sqlitemigration] the SQLite engine did not load: {0}", e);
			return false;
		}
	}

	// A file is there only if it exists AND its size says it has something in it.
	// Exists is true for a leftover zero-byte file.
	static bool _SqliteFilePresent(StorePath path)
	{
		// Any failure to read the size counts as not present rather than throwing, so Classify
		// falls through to the Exists-based branches.
		try { return path.Exists && new FileInfo(path.MainFile).Length > 0; }
		catch { return false; }
	}

	// Whether a conversion's exception says the SOURCE is the fault.
	internal static bool IsSourceFault(Exception e, string src) =>
		e is LevelDb.Exception
		|| (e is SourceOpenException soe
			? !soe.HeldLock
			: e is ConvertException ce && ce.ExitCode == 3 && ce.Message.Contains(src, StringComparison.Ordinal));

	// A debug-launch simulation of a volume having N free bytes; every path that decides on
	// space reads it.
	internal static long? SimulatedLowDisk()
		=> Zalsabex.CommandLine.Get("simulatelowdisk") is { } s
			&& long.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out var n) ? n : null;

	/// <summary>
	/// Internal to Classify; only Usable lets the SQLite file be opened as the store.
	/// </summary>
	private enum SqliteProbe
	{
		Usable = 0,
		Unusable = 1,
		StorageUnavailable = 2,
	}

	// -- Classification --------------------------------------------------------------------------------------

	// A LevelDB left beside a usable sqlite file is stale; it is renamed aside, unless a frozen
	// copy already sits there, in which case the operator is told.
	internal static void FreezeStaleLevelDb(string dbdir)
	{
		var db = LevelDbPath(dbdir);
		// Nothing to freeze when no live LevelDB directory exists.
		if (!Directory.Exists(db))
			return;

		var frozen = FrozenLevelDbPath(dbdir);
		// A second rename would collide with the existing frozen copy, so the live directory is
		// left in place and only logged.
		if (Directory.Exists(frozen))
		{
			Log.WriteWarning("[sqlitemigration] {0} is live beside {1} and {2}; it is not read, and can be removed",
				db, frozen, SqlitePath(dbdir).MainFile);
			return;
		}

		_FreezeLevelDb(dbdir, SqlitePath(dbdir).MainFile +
			" is the live store, and this LevelDB beside it is stale (a crash or a failed rename " +
			"after an earlier migration, or a copy placed by hand)");
	}

	// -- Conversion -------------------------------------------------------------------------------------------

	// The argument every default caller uses, in its direction.
	internal static int MaxSqlitePath
		=> IsWindows() ? MaxWindowsSqlitePath : int.MaxValue;

	// A five-fold margin over the source, plus a floor of 1 GiB.
	public static long RequiredBytes(long leveldbbytes) => (leveldbbytes * FREE_SPACE_MULTIPLIER) + FREE_SPACE_FLOOR;

	// -- Sweep -----------------------------------------------------------------------------------------------

	internal static string[] _LegacyTrees(string datadir)
	{
		// Frozen ".bak" copies are excluded so an already-migrated store is not counted as legacy.
		return [.. Directory.GetDirectories(datadir, "broker_*.db*", SearchOption.TopDirectoryOnly)
			.Where(d => !d.EndsWith(".bak", StringComparison.Ordinal))];
	}

	// -- Invariants -------------------------------------------------------------------------------------------
	//
	// Refuse a data directory that names a database of a version this build does not know, before
	// anything opens one.
	internal static void CheckValidDatabaseVersion(string datadir)
	{
		// A missing data directory holds no database and is not refused.
		if (!Directory.Exists(datadir))
			return;

		foreach (var dir in Directory.GetDirectories(datadir, "broker_*", SearchOption.TopDirectoryOnly))
		{
			var name = Path.GetFileName(dir);
			// The version is the single character before ".db", so "broker_12.db" reads as 2;
			// index 0 is skipped because no character precedes it.
			var dbIndex = name.IndexOf(".db", StringComparison.Ordinal);
			if (dbIndex < 1
				|| !int.TryParse(name.Substring(dbIndex - 1, 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out var version))
				continue;

			// Only newer versions are refused; older ones are left for MigrateToV4IfNeeded to
			// rename forward.
			if (version > CurrentLevelDbVersion)
			{
				var message = $"Broker db version {version} is incompatible. Expected version {CurrentLevelDbVersion} or lower.";
				Log.WriteError(message);
				throw new IncompatibleDatabaseVersionException(DatabaseRefusal.NewerBuild, message);
			}
		}

		foreach (var file in Directory.GetFiles(datadir, "broker_*.sqlite", SearchOption.TopDirectoryOnly))
		{
			var name = Path.GetFileNameWithoutExtension(file);
			var underscore = name.LastIndexOf('_');
			// Files without a numeric suffix after the last underscore are ignored rather than
			// refused.
			if (underscore >= 0
				&& int.TryParse(name.Substring(underscore + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out var version)
				&& version > 5)
			{
				var message = $"Broker sqlite db version {version} is incompatible. Expected version 5 or lower.";
				Log.WriteError(message);
				throw new IncompatibleDatabaseVersionException(DatabaseRefusal.NewerBuild, message);
			}
		}
	}
}
