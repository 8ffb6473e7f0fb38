using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace Sqlite.Kv;

/// <summary>
/// Sets the e_sqlite3 provider once per process. A provider is registered process-wide, so
/// this is the one place to set it; every connection goes through it.
/// </summary>
public static class SqliteEngine
{
    static readonly object _lock = new();
    static bool _loaded;

    public static void EnsureLoaded()
    {
        // The check and the set happen under the lock, so concurrent first callers register the
        // provider only once.
        lock (_lock)
        {
            if (_loaded) return;
            // The provider is set before any connection is made. Connect calls this first.
            raw.SetProvider(new SQLite3Provider_e_sqlite3());
            _loaded = true;
        }
    }

    /// <summary>A connection on the bundled engine, initialised if this is the first use.</summary>
    public static SqliteConnection Connect(string connectionString)
    {
        EnsureLoaded();
        return new SqliteConnection(connectionString);
    }
}
