/*
 * Tests the migration command line and the converter that copy a LevelDB key-value store into
 * SQLite. Each test gets a fresh data directory. The fixture entries have hex-written binary keys,
 * and they are read back from SQLite to prove the copy is exact byte for byte. The command-line
 * tests pin the exit codes: 0 migrated, 2 help or bad arguments, 10 nothing to convert, 20 too
 * little space, 25 a refused legacy directory. A failed convert carries its own code on
 * ConvertException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Base;
using Sqlite.KvConvert;
using Sqlite.KvMigration;
using Xunit;

namespace Zalsabex.Tests.Storage
{
    public sealed class StoreMigrationTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "store-" + Guid.NewGuid().ToString("N"));

        public StoreMigrationTests() => Directory.CreateDirectory(_dir);

        public void Dispose()
        {
            // Pooled SQLite connections may keep the database file open, and then the recursive
            // delete could fail, so the pools are cleared first.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(_dir, true);
        }

        // Binary keys under two prefixes, an empty value and one larger than a page.
        static readonly Dictionary<string, byte[]> Entries = new()
        {
            ["0100ff"] = Encoding.UTF8.GetBytes("first"),
            ["0101"] = Array.Empty<byte>(),
            ["02"] = new byte[] { 0, 1, 2, 255 },
            ["02ff00"] = new byte[70000],
        };

        /// <summary>
        /// The hex keys are parsed into bytes here. The database is disposed on return, so a later
        /// migration can open it.
        /// </summary>
        void WriteLevelDb(string path)
        {
            using var db = new LevelDb.Database(path);
            foreach (var kv in Entries)
                db.Put(Convert.FromHexString(kv.Key), kv.Value);
        }

        /// <summary>
        /// Calls Main in process, with string writers standing in for stdout and stderr, and
        /// returns the exit code together with both texts.
        /// </summary>
        static (int Exit, string Out, string Err) Run(params string[] args)
        {
            var stdout = new StringWriter();
            var stderr = new StringWriter();
            var exit = StoreMigrationCli.Main(args, stdout, stderr);
            return (exit, stdout.ToString(), stderr.ToString());
        }

        [Fact]
        public void Migrate_ConvertsTheLevelDbStoreIntoSqliteAndFreezesIt()
        {
            // The fixture is written as the broker_4.db store. The migration is expected to
            // produce broker_5.sqlite from it.
            WriteLevelDb(Path.Combine(_dir, "broker_4.db"));

            var (exit, output, _) = Run("-datadir=" + _dir);

            Assert.Equal(0, exit);
            Assert.Contains("RaldaVel: exit 0 Migrated", output);
            // On success the LevelDB directory is renamed with a .bak suffix, so the original name
            // no longer exists.
            Assert.True(Directory.Exists(Path.Combine(_dir, "broker_4.db.bak")));
            Assert.False(Directory.Exists(Path.Combine(_dir, "broker_4.db")));
            using var sqlite = new Sqlite.Kv.Database(Path.Combine(_dir, "broker_5.sqlite"));
            foreach (var kv in Entries)
            {
                Assert.True(sqlite.TryGetValue(Convert.FromHexString(kv.Key), out byte[] value));
                Assert.Equal(kv.Value, value);
            }
            // Count matching the fixture shows that nothing beyond the copied entries was written.
            Assert.Equal(Entries.Count, sqlite.Count());
        }

        [Fact]
        public void Main_ChoosesItsExitCodes()
        {
            var help = Run("-help");
            Assert.Equal(2, help.Exit);
            // Help exits with 2 and prints its usage text on stdout.
            Assert.StartsWith("RaldaVel -datadir=<dir>", help.Out);

            var bad = Run("-datadir=" + _dir, "-bogus");
            Assert.Equal(2, bad.Exit);
            Assert.Contains("unknown flag -bogus", bad.Err);
            // On an unknown flag, stderr carries the error plus the usage text, which lists the
            // exit codes.
            Assert.Contains("exit: 0 migrated", bad.Err);

            Assert.Equal(2, Run().Exit);
            // A lock owner of 0 is rejected even when the data directory is valid.
            Assert.Equal(2, Run("-lockowner=0", "-datadir=" + _dir).Exit);

            // An empty data directory has nothing to convert.
            var empty = Run("-datadir=" + _dir, "-json");
            Assert.Equal(10, empty.Exit);
            // With -json the result is written as a JSON object.
            Assert.Contains("\"result\":\"NothingToConvert\"", empty.Out);
        }

        [Fact]
        public void Main_RefusesTooLittleSpaceAndANewerStore()
        {
            WriteLevelDb(Path.Combine(_dir, "broker_4.db"));
            // With -simulatelowdisk=1000 the run must stop with exit code 20 before converting.
            Assert.Equal(20, Run("-datadir=" + _dir, "-simulatelowdisk=1000").Exit);
            // The refusal leaves the LevelDB live and writes no SQLite store.
            Assert.True(Directory.Exists(Path.Combine(_dir, "broker_4.db")));
            Assert.False(File.Exists(Path.Combine(_dir, "broker_5.sqlite")));

            // Once migrated, a second run finds a usable store and converts nothing.
            Assert.Equal(0, Run("-datadir=" + _dir).Exit);
            // The first run migrates and exits 0. The second finds the SQLite store already there
            // and exits 10.
            Assert.Equal(10, Run("-datadir=" + _dir).Exit);
        }

        [Fact]
        public void Main_RefusesALegacyDirectoryOfANewerVersion()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "broker_3.db"));
            Directory.CreateDirectory(Path.Combine(_dir, "broker_6.db.x"));
            // With broker_3.db and broker_6.db.x both present, the run is expected to refuse with
            // 25 rather than convert anything.
            Assert.Equal(25, Run("-datadir=" + _dir).Exit);
        }

        [Fact]
        public void Convert_CopiesEveryKeyAndValueByteForByte()
        {
            var src = Path.Combine(_dir, "src");
            var dest = Path.Combine(_dir, "out.sqlite");
            WriteLevelDb(src);

            // Log is null, so the run writes no progress text.
            var result = Converter.Run(new ConvertOptions { Source = src, Dest = dest, Log = null });

            Assert.Equal(Entries.Count, result.Entries);
            Assert.Equal(Entries.Count, result.VerifiedEntries);
            // Prefix 0x01 counts two entries, the keys 0100ff and 0101, so the first key byte is
            // what groups them.
            Assert.Equal(2, result.Prefixes[0x01].Entries);
            // Under prefix 0x02 the values are 4 and 70000 bytes long, so the largest is 70000.
            Assert.Equal(70000, result.Prefixes[0x02].MaxValBytes);
            // Verify, run on its own, compares both stores again and returns the number of
            // matching entries, which is 4.
            Assert.Equal(Entries.Count, Converter.Verify(src, dest));
        }

        [Fact]
        public void Convert_RefusesASourceThatIsNotALevelDb()
        {
            var src = Path.Combine(_dir, "notadb");
            Directory.CreateDirectory(src);
            var dest = Path.Combine(_dir, "out.sqlite");

            var e = Assert.Throws<ConvertException>(() => Converter.Run(new ConvertOptions { Source = src, Dest = dest, Log = null }));

            Assert.Equal(3, e.ExitCode);
            // Opening it would have created an empty LevelDB there.
            Assert.False(File.Exists(Path.Combine(src, "CURRENT")));
            // The destination file is not created either when the source is refused.
            Assert.False(File.Exists(dest));
        }
    }
}
