/*
 * Wraps a key space with one transaction that opens on first use, and decides whether a stored
 * music database may be opened. Most MusicStore reads and writes go through that transaction. The
 * Committed members call the key space directly, and the promoted-row members throw unless the
 * transaction is the SQLite type. Commit clears the transaction, so the next call through it
 * begins a new one. PromotedSetFingerprint gives the digest expected for each music version.
 * MigrationGate.Decide checks a store's recorded versions and digest against this build and
 * returns success or a refusal status.
 */
using System;
using System.Collections.Generic;
using Base;
using Zalsabex.Kv;
using Sqlite.Kv;

namespace Zalsabex.Broker.Music
{
   internal sealed class MusicStore : System.IDisposable
   {
      private readonly IKeySpace _ks;
      /// <summary>
      /// Null while no transaction is open. _Tx sets it, and Commit and Dispose clear it.
      /// </summary>
      private IKvTransaction _tx;

      internal MusicStore(IKeySpace ks) { _ks = ks; }

      /// <summary>
      /// Any member that goes through _Tx begins a transaction if none is open, so even a plain
      /// read opens one.
      /// </summary>
      private IKvTransaction _Tx => _tx ??= _ks.BeginTransaction();

      internal void Put(byte[] key, ByteBuffer val) => _Tx.Put(key, val);

      /// <summary>
      /// Calls the key space directly instead of going through _Tx, so it neither opens a
      /// transaction nor joins the open one.
      /// </summary>
      internal void PutCommitted(byte[] key, ByteBuffer val) => _ks.Put(key, val);

      internal void Delete(byte[] key) => _Tx.Delete(key);

      internal bool TryGetValue(byte[] key, out ByteBuffer val) => _Tx.TryGetValue(key, out val);

      internal bool TryGetValue(byte[] key, out byte[] val) => _Tx.TryGetValue(key, out val);

      internal IEnumerable<KeyValuePair<byte[], ByteBuffer>> LoadPrefixedByUnordered(byte[] prefix) => _Tx.LoadPrefixedByUnordered(prefix);

      /// <summary>
      /// Like the other Committed members, this goes to the key space and leaves _tx untouched.
      /// </summary>
      internal IEnumerable<KeyValuePair<byte[], ByteBuffer>> LoadPrefixedByCommitted(byte[] prefix) => _ks.LoadPrefixedBy(prefix);

      internal IEnumerable<byte[]> KeysInRangeCommitted(byte[] start, byte[] end) => _ks.KeysInRange(start, end);

      internal bool TryGetValueCommitted(byte[] key, out ByteBuffer val) => _ks.TryGetValue(key, out val);

      internal void Preload(params byte[] subprefixes) => _Tx.Preload(subprefixes);

      /// <summary>
      /// Null when the key space's transactions are not the SQLite type. Reading it opens a
      /// transaction through _Tx.
      /// </summary>
      internal Sqlite.Kv.Transaction TypedTransactionOrNull => _Tx as Sqlite.Kv.Transaction;
      /// <summary>
      /// Checks the key space type without opening a transaction, so it suits a check made before
      /// any other work.
      /// </summary>
      internal bool HasTypedTransactions => _ks is Sqlite.Kv.KeySpace;
      internal void PutPromoted(string table, string keycolumn, KeyValuePair<string, object>[] columns)
         => _RequireTyped().PutTyped(table, keycolumn, columns);
      internal void DeletePromoted(string table, string keycolumn, byte[] pk) => _RequireTyped().DeleteTyped(table, keycolumn, pk);

      internal bool TryGetPendingPromoted(string table, byte[] pk, out PendingTypedOp op)
         => _RequireTyped().TryGetPendingTyped(table, pk, out op);

      internal IReadOnlyList<PendingTypedOp> PendingPromoted(string table) => _RequireTyped().PendingTyped(table);

      internal void PutRows(string table, string keycolumn, KeyValuePair<string, object>[] columns,
         IReadOnlyList<ChildRows> children, SideBlob side) => _RequireTyped().PutRows(table, keycolumn, columns, children, side);
      internal void DeleteRows(string table, string keycolumn, byte[] pk,
         IReadOnlyList<(string ChildTable, string ForeignKey)> dependents) => _RequireTyped().DeleteRows(table, keycolumn, pk, dependents);

      internal void PutStoredRows(string table, string keycolumn, KeyValuePair<string, object>[] columns,
         IReadOnlyList<StoredChildRows> children) => _RequireTyped().PutStoredRows(table, keycolumn, columns, children);
      internal void DeleteStoredRows(string table, string keycolumn, byte[] pk,
         IReadOnlyList<(string ChildTable, string ForeignKey)> dependents) => _RequireTyped().DeleteStoredRows(table, keycolumn, pk, dependents);
      internal bool TryGetPendingStoredRows(string table, byte[] pk, out PendingStoredRowsOp op)
         => _RequireTyped().TryGetPendingStoredRows(table, pk, out op);

      /// <summary>
      /// Every promoted-row member goes through here. It first opens a transaction if none is open,
      /// then throws when that transaction is not the SQLite type.
      /// </summary>
      private Sqlite.Kv.Transaction _RequireTyped()
         => TypedTransactionOrNull ?? throw new InvalidOperationException("MusicStore: promoted rows need the SQLite engine");

      internal IEnumerable<byte[]> PendingDeleteKeys => _Open.PendingDeleteKeys;
      internal IEnumerable<byte[]> PendingWriteKeys => _Open.PendingWriteKeys;

      /// <summary>
      /// Unlike _Tx it never opens a transaction. PendingDeleteKeys, PendingWriteKeys, Size,
      /// OpCount and Commit therefore throw when none is open.
      /// </summary>
      private IKvTransaction _Open => _tx ?? throw new InvalidOperationException("MusicStore has no open transaction");

      internal bool HasTransaction => _tx != null;
      internal int Size => _Open.Size;

      internal int OpCount => _Open.OpCount;

      /// <summary>
      /// The finally clears _tx whether or not Commit throws, so the next access through _Tx begins
      /// a new transaction. The return value is the elapsed milliseconds the committed transaction
      /// reports.
      /// </summary>
      internal double Commit(bool trace)
      {
         var open = _Open;
         try { open.Commit(trace); return open.ElapsedMilliseconds; }
         finally { _tx = null; }
      }

      /// <summary>
      /// Disposes only an open transaction and clears the field, so a second call does nothing.
      /// </summary>
      public void Dispose()
      {
         if (_tx != null) { _tx.Dispose(); _tx = null; }
      }
   }

   public static class PromotedSetFingerprint
   {
      /// <summary>
      /// The last ladder step maps to Current, which is computed from this build's declarations.
      /// Every other listed step returns a fixed digest, and a step outside the list throws.
      /// </summary>
      internal static string ForStep(LadderStep step)
         => step == MusicDatabase.LastStep ? Current : step switch
         {
            LadderStep.Promotion => "36cfed43e1b4816cc827d5b243ebac6dbcbcb8265a691ee9c7eda64c258839d5",
            LadderStep.Rows => "81b0ffb9c07d99cc7d0c880e872ad78161f19578a4d0b88151d8f09e8608e79c",
            LadderStep.Indexes => "0c4bec8eafcff62f9cc183be3bbdf1d874e915f3a1593bb04810707b135963c4",
            LadderStep.Scalars => "d9a2e230bdf13566c17f66c3a52831acca181787a61b32191cc12b90b1eb1777",
            LadderStep.Tags => "841cab8bf7c019dba92af4f66111414f496b8080d76f7c65a7797053f94672e4",
            LadderStep.LocalMetadata => "dcec11eddb5b4d65c53d12bde8530c3279d4076c04fffd53d12182dcca5e2f6e",
            LadderStep.LocalTrackLists => "3af0880fabca1f70390752adc55074b6f2a21e653d01d36082df690a517009e8",
            LadderStep.WaveformLyrics => "bcd9403c7e4e786304ffe605d8f9468d0c5294e71188049e771d681c3989dfe0",
            LadderStep.MetadataTrack => "bcc89e315d6751a7465bde17d05a019815636084128403094b193c19274dc2ed",
            LadderStep.LocalizedTitle => "49f2ef40643160b55c328fc44e967f58b4b20478dbdcb44ef9b8c8058af7d97b",
            _ => throw new ArgumentOutOfRangeException(nameof(step), step, "a step that is not the last has no frozen digest"),
         };

      /// <summary>
      /// Music version 9 maps to ladder step 0, so version 12 becomes (LadderStep)3. A version
      /// below 9, or above TopMigrationVersion, gives null.
      /// </summary>
      public static string ForVersion(int musicVersion)
         => musicVersion < 9 || musicVersion > MusicDatabase.TopMigrationVersion ? null : ForStep((LadderStep)(musicVersion - 9));

      /// <summary>
      /// Joins the digest of the current promoted-set declarations with a fixed string, separated
      /// by a newline.
      /// </summary>
      public static string Canonical() => Sqlite.Declaration.Emit.PromotedSetDigest.Current() + '\n' + "b87e22818ebef83bdda5bb55383682ef4977e02ff0dec87cb0bc2ef01dc51314";

      /// <summary>
      /// SHA-256 of the UTF-8 bytes of Canonical, written as lowercase hex.
      /// </summary>
      private static string _Compose() => System.Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(Canonical())));

      /// <summary>
      /// Computed once, when the class is first used.
      /// </summary>
      public static readonly string Current = _Compose();
   }

   internal static class MigrationGateStatus
   {
      internal static readonly Status StoredStateNewer = new("StoredStateNewer");
      internal static readonly Status StoredStateRefused = new("StoredStateRefused");

      /// <summary>
      /// ReasonOf searches this map in reverse, so each reason must map to its own status.
      /// </summary>
      internal static readonly IReadOnlyDictionary<DatabaseRefusal, Status> ForReason = new Dictionary<DatabaseRefusal, Status>
      {
         [DatabaseRefusal.NewerBuild] = StoredStateNewer,
         [DatabaseRefusal.CannotOpen] = StoredStateRefused,
      };
   }

   internal static class MigrationGate
   {
      /// <summary>
      /// Decide appends this text to its refusal for a store at version 9 or above that has no
      /// digest.
      /// </summary>
      internal const string LevelDbStepAdvice = "Do not add a LevelDB ladder step after music version 8. A converted store keeps its LevelDB music version, and from version 9 the SQLite ladder gives each version a different meaning. Ask the migration team how the data fix reaches the two engines.";

      /// <summary>
      /// Throws on an empty reason or a refusal kind missing from ForReason, so every refusal
      /// carries a known status and a message.
      /// </summary>
      private static Result _Refuse(DatabaseRefusal why, string reason)
      {
         if (string.IsNullOrEmpty(reason)) throw new ArgumentException("a refusal names the state it refuses", nameof(reason));
         var found = MigrationGateStatus.ForReason.TryGetValue(why, out var status);
         if (!found) throw new ArgumentException($"a refusal names its reason", nameof(why));
         return new Result(status, reason);
      }

      /// <summary>
      /// Scans ForReason for the decision's status. Success or any other status throws.
      /// </summary>
      internal static DatabaseRefusal ReasonOf(Result decision)
      {
         foreach (var (reason, status) in MigrationGateStatus.ForReason) if (decision.Status == status) return reason;
         throw new ArgumentException($"not a refusal from MigrationGate.Decide: {decision}", nameof(decision));
      }

      // musicVersion is null when the key is absent (a fresh database); digest is the promoted-set
      // fingerprint the store recorded, or null when it recorded none.
      internal static Result Decide(long? userVersion, int? musicVersion, string digest, int topVersion)
      {
         // An absent music version counts as 0, so a fresh database takes the below-8 path and
         // opens when it has no digest.
         int baseline = musicVersion ?? 0;
         bool hasDigest = !string.IsNullOrEmpty(digest);

         // A number this build has not reached: out of reach whatever it says about schema or promotion.
         if (baseline > topVersion)
            return _Refuse(DatabaseRefusal.NewerBuild, $"the store is at music version {baseline}, and this build knows versions up to {topVersion}; a newer build wrote it");

         // A null userVersion skips this check. For example, userVersion 3 with music version 10
         // is refused as CannotOpen.
         if (userVersion is { } uv && uv < 4 && baseline >= 9)
            return _Refuse(DatabaseRefusal.CannotOpen,
               $"the store is at music version {baseline} but storage version {userVersion}, and no build writes that pair");

         if (baseline < 8)
         {
            if (!hasDigest) return Status.Success;
            return _Refuse(DatabaseRefusal.CannotOpen,
               $"the store is at music version {baseline} and carries a promoted-set digest, and no build writes that pair");
         }

         // At version 8, a digest means an 8->9 move has begun. Only a build whose version-9
         // digest matches it may go on.
         if (baseline == 8)
         {
            if (!hasDigest) return Status.Success;
            if (topVersion < 9)
               return _Refuse(DatabaseRefusal.NewerBuild,
                  "interrupted promotion: an 8->9 move started, and this build has no typed tables to finish it or to read the rows it moved");
            // This is the digest this build declares for version 9. On a match, the build can
            // finish the move.
            var expected = PromotedSetFingerprint.ForVersion(9);
            if (digest == expected) return Status.Success;
            return _Refuse(DatabaseRefusal.CannotOpen,
               "interrupted promotion: an 8->9 move was started by a build declaring set '" + digest + "', and this build's version-9 set is '" + expected
               + "'. The records already moved carry the first set's columns. Finish the move with the build that started it, or restore the database from backup.");
         }

         // From version 9 on, a digest is required, because only it tells which columns the rows
         // hold.
         if (!hasDigest)
            return _Refuse(DatabaseRefusal.CannotOpen,
               $"the store is at music version {baseline} but carries no promoted-set digest; nothing can say which columns its rows hold. "
               + "A LevelDB ladder step after version 8 would write this state. " + LevelDbStepAdvice);

         // A store at version 18 that already carries the version-19 digest is accepted when this
         // build reaches version 19.
         if (baseline == 18 && topVersion >= 19 && digest == PromotedSetFingerprint.ForVersion(19))
            return Status.Success;

         // Otherwise the digest must equal this build's digest for the store's own version. For
         // example, a store at version 12 is checked against ForVersion(12).
         var current = PromotedSetFingerprint.ForVersion(baseline);
         if (digest != current)
            return _Refuse(DatabaseRefusal.CannotOpen,
               $"promoted-set mismatch: the store is at music version {baseline} with set '{digest}', and this build's set for that "
               + $"version is '{current}'. The rows on disk do not carry the columns this build reads for them.");

         return Status.Success;
      }
   }
}
