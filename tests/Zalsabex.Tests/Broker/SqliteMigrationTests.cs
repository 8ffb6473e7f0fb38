/*
 * Tests the choice between LevelDb and Sqlite storage for a data directory. Switch combines a
 * forced flag, a pending purge and the offered bit into a consent state. Decide turns that and the
 * directory's contents into a StorageDecision. Offer and OfferSlot publish a migration offer and
 * take the answer, and Run performs the conversion. Each test gets a new temporary directory, and
 * writing a LevelDb database into it gives it existing data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Xunit;

namespace Zalsabex.Tests.Broker
{
    public sealed class SqliteMigrationTests : IDisposable
    {
        /// <summary>
        /// A new directory per test instance, and xUnit builds one instance per test, so tests
        /// never share files.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "sqlitemigration-" + Guid.NewGuid().ToString("N"));

        public SqliteMigrationTests() => Directory.CreateDirectory(_dir);

        public void Dispose()
        {
            // Pooled Sqlite connections can keep database files open, and clearing the pools first
            // lets the recursive delete succeed.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(_dir, true);
        }

        void WriteLevelDb()
        {
            // With this one entry the directory holds LevelDb data, which turns a forced Decide
            // from Sqlite into MigrateThenSqlite.
            using var db = new LevelDb.Database(Path.Combine(_dir, "broker_4.db"));
            db.Put(new byte[] { 1, 2 }, new byte[] { 3 });
        }

        /// <summary>
        /// The third argument stays false here; the pending-purge case calls Switch directly.
        /// </summary>
        SqliteSwitch Switch(bool forced = false, bool offered = true) =>
            SqliteMigration.Switch(forced, _dir, false, () => offered);

        /// <summary>
        /// Decide reads the directory as well as the switch, so its answer changes once LevelDb
        /// data, a consent file or a recorded failure appears.
        /// </summary>
        StorageDecision Decide(SqliteSwitch sw, bool purge = false) =>
            SqliteMigration.Decide(_dir, sw, purge, null, null, null);

        [Fact]
        public void AcceptedOffer_MigratesAtTheNextEdgeAndTheRunUsesTheConsentUp()
        {
            WriteLevelDb();
            var published = new List<SqliteMigrationOffer>();
            var slot = new SqliteMigration.OfferSlot(o => { lock (published) published.Add(o); });

            Assert.Equal(StorageDecision.LevelDb, Decide(Switch()));
            // PublishFrom measures the offer off the calling thread and hands it to the callback,
            // hence the wait below; long.MaxValue as the space argument makes the space check
            // pass.
            slot.PublishFrom(_dir, () => SqliteMigration.Offer(_dir, Switch(), false, long.MaxValue, null));
            System.Threading.SpinWait.SpinUntil(() => { lock (published) return published.Count == 1; }, 10000);
            Assert.True(published[0].IsSpaceSufficient);

            Assert.Equal(Status.Success, slot.Accept(null));
            // Accepting withdraws the shown offer by publishing null.
            Assert.Null(published[^1]);
            // The consent that Accept recorded makes the next decision migrate.
            Assert.Equal(StorageDecision.MigrateThenSqlite, Decide(Switch()));

            var outcome = SqliteMigration.Run(_dir);

            Assert.True(outcome.Migrated);
            // A completed Run removes the consent, so the directory now opens as Sqlite.
            Assert.False(SqliteMigration.HasConsent(_dir));
            Assert.Equal(StorageDecision.Sqlite, Decide(Switch()));
        }

        [Fact]
        public void Decide_FollowsTheSwitch()
        {
            Assert.Equal(StorageDecision.LevelDb, Decide(Switch()));
            Assert.Equal(StorageDecision.Sqlite, Decide(Switch(forced: true)));

            WriteLevelDb();
            Assert.Equal(StorageDecision.LevelDb, Decide(Switch(offered: true)));
            Assert.Equal(StorageDecision.MigrateThenSqlite, Decide(Switch(forced: true)));
            // With LevelDb data and a forced switch, asking for a purge gives Purge in place of
            // MigrateThenSqlite.
            Assert.Equal(StorageDecision.Purge, Decide(Switch(forced: true), purge: true));

            // A consent still migrates when the bit has gone off again.
            File.WriteAllText(Path.Combine(_dir, SqliteMigration.ConsentFile), "");
            Assert.Equal(StorageDecision.MigrateThenSqlite, Decide(Switch(offered: false)));
            // A pending purge takes the consent with it.
            Assert.False(SqliteMigration.Switch(false, _dir, true, () => true).Consented);
            SqliteMigration.ClearConsent(_dir);

            // -sqlitestorage does not retry a conversion that failed.
            SqliteMigration._RecordFailure(_dir, "test");
            Assert.Equal(StorageDecision.LevelDb, Decide(Switch(forced: true)));
        }

        [Fact]
        public void Offer_OnlyWhereTheBitOffersAndNoConsentIsGiven()
        {
            Assert.Null(SqliteMigration.Offer(_dir, Switch(), false, long.MaxValue, null));
            WriteLevelDb();
            Assert.Null(SqliteMigration.Offer(_dir, Switch(offered: false), false, long.MaxValue, null));
            Assert.Null(SqliteMigration.Offer(_dir, Switch(), true, long.MaxValue, null));
            // With 0 as the space argument the offer is still made, but flagged as insufficient.
            Assert.False(SqliteMigration.Offer(_dir, Switch(), false, 0, null).IsSpaceSufficient);
            Assert.Null(SqliteMigration.Offer(_dir, Switch(), false, long.MaxValue, 10));

            File.WriteAllText(Path.Combine(_dir, SqliteMigration.ConsentFile), "");
            Assert.Null(SqliteMigration.Offer(_dir, Switch(), false, long.MaxValue, null));
        }

        [Fact]
        public void OfferSlot_DeclinedOrClearedOfferIsNotShownAgain()
        {
            WriteLevelDb();
            var published = new List<SqliteMigrationOffer>();
            var slot = new SqliteMigration.OfferSlot(o => { lock (published) published.Add(o); });
            // Nothing has been published yet, so there is nothing to accept.
            Assert.Equal(Status.NotAvailable, slot.Accept(null));

            slot.PublishFrom(_dir, () => new SqliteMigrationOffer());
            System.Threading.SpinWait.SpinUntil(() => { lock (published) return published.Count == 1; }, 10000);
            Assert.Equal(Status.Success, slot.Decline());
            slot.PublishFrom(_dir, () => new SqliteMigrationOffer());
            // After a decline, a new offer for the same directory is not shown, so there is still
            // nothing to accept.
            Assert.Equal(Status.NotAvailable, slot.Accept(null));

            // An offer still being measured when the edge clears it is dropped.
            var other = Path.Combine(_dir, "other");
            var gate = new System.Threading.ManualResetEventSlim();
            slot.PublishFrom(other, () => { gate.Wait(); return new SqliteMigrationOffer(); });
            slot.Clear();
            gate.Set();
            // Gives the released measurement time to finish, so a late publish would show up in
            // published before the checks run.
            System.Threading.Thread.Sleep(200);
            lock (published)
            {
                // Only the first offer ever appeared; the later ones were suppressed or dropped,
                // and the last entry is the clearing null.
                Assert.Single(published, o => o != null);
                Assert.Null(published[^1]);
            }
            Assert.Equal(Status.NotAvailable, slot.Accept(null));
        }

        [Fact]
        public void Continue_ReplaysOnlyTheLoginTheLatchRefused()
        {
            // With 3 and 3 the store opens, with 4 matching 4 the refused login is replayed, and
            // with 5 against 4 it is dropped.
            Assert.Equal(AfterMigration.Open, SqliteMigration.Continue(3, 3, 0));
            Assert.Equal(AfterMigration.ReplayLogin, SqliteMigration.Continue(3, 4, 4));
            Assert.Equal(AfterMigration.Drop, SqliteMigration.Continue(3, 5, 4));
        }
    }
}
