using System.IO;
using System.Threading;
using Sqlite.KvMigration;

namespace Zalsabex.Broker
{
    public static partial class SqliteMigration
    {
        /// <summary>How the conversion of a restored store ended, in the conversion tool's exit.</summary>
        internal sealed class RestoredConversion
        {
            public MigrateExit Exit;
            public string Message;
        }

        /// <summary>
        /// Whether a restored store directory is converted before it is installed: under
        /// -sqlitestorage (or the given value), a LevelDB with no SQLite file beside it.
        /// </summary>
        internal static bool RestoreConverts(string dir, bool? sqlitestorage)
        {
            return (sqlitestorage ?? Database.SqliteStorageEnabled)
                && Directory.Exists(StoreMigration.LevelDbPath(dir))
                && !StoreMigration.SqlitePath(dir).Exists;
        }

        /// <summary>
        /// Converts a restored store the way the conversion tool does, taking the directory's lock
        /// itself: nothing has the restored directory open.
        /// </summary>
        internal static RestoredConversion ConvertRestored(string dir, CancellationToken cancel)
        {
            cancel.ThrowIfCancellationRequested();
            var result = StoreMigrationCli.Execute(new CliOptions { DataDir = dir });
            return new RestoredConversion { Exit = result.Exit, Message = result.Message };
        }
    }
}
