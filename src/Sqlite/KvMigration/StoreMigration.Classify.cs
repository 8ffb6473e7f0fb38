using Sqlite.Kv;

namespace Sqlite.KvMigration;

internal static partial class StoreMigration
{
	// -- Classification --------------------------------------------------------------------------------------
	//
	// The one answer to what the data directory holds, with a shape that forces each caller
	// to consider the SQLite file.

	// How much more free than the LevelDB a volume must have before the convert runs. Justified in
	// the comment on RequiredBytes.
	private const long FREE_SPACE_MULTIPLIER = 5;

	/// <summary>
	/// 1 GiB, added after the multiplier: a 100 MB LevelDB needs 500 MB + 1 GiB free.
	/// </summary>
	private const long FREE_SPACE_FLOOR = 1024L * 1024 * 1024;

	internal static StoreShape Classify(string dbdir, Func<StorePath, int, string> probe = null,
		Func<string, long?> freeSpace = null, Action loadEngine = null)
	{
		var sqlite = SqlitePath(dbdir);
		var frozen = Directory.Exists(FrozenLevelDbPath(dbdir));
		var leveldb = Directory.Exists(LevelDbPath(dbdir));
		// Exists includes an empty file; sqlitePresent additionally requires a nonzero length.
		var sqliteExists = sqlite.Exists;
		var sqlitePresent = _SqliteFilePresent(sqlite);

		// The engine is loaded only when there is a file to probe, so an engine fault never blocks
		// a pure LevelDB or empty directory.
		if (sqlitePresent && !EngineLoads(loadEngine))
			return StoreShape.EngineUnavailable;

		var probed = sqlitePresent
			? _ProbeSqlite(sqlite, probe ?? ((p, v) => Database.RequireConvertedFile(p, v)), freeSpace)
			: SqliteProbe.Unusable;

		if (probed == SqliteProbe.Usable)
			return StoreShape.UsableSqlite;
		if (probed == SqliteProbe.StorageUnavailable)
			return StoreShape.StorageUnavailable;
		// An unusable SQLite file, even empty, or a frozen copy without a usable file means an
		// earlier migration went partway; it is not converted again over it.
		if (sqliteExists || frozen)
			return StoreShape.Broken;
		if (leveldb)
			return StoreShape.LiveLevelDb;
		// Checked last, so a live v4 LevelDB takes precedence over older trees beside it.
		if (Directory.Exists(dbdir) && _LegacyTrees(dbdir).Length != 0)
			return StoreShape.LegacyOnly;
		return StoreShape.Empty;
	}
}
