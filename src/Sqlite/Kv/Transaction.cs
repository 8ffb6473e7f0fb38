/*
 * Buffers key-value writes and deletes plus typed row operations for one SQLite database, then
 * applies them together in one write batch on Commit. Raw KV ops live in three collections keyed
 * by byte arrays: pending deletes, pending writes and preloaded values. The ByteBuffer references
 * in them are retained and released by this class. Typed ops live either in an insert list or in a
 * per-(table, key) slot dictionary where a later op replaces an earlier one. Reads check the
 * buffers before the database, adding the optional one-byte prefix to database keys. Commit and
 * Dispose both mark the transaction dead, after which every call that runs _CheckLive throws.
 */
using Base;
using Zalsabex.Kv;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using Sqlite.Schema;

namespace Sqlite.Kv;

/// <summary>
/// A caller stages ops, may read through the buffers, and ends with Commit or Dispose; either one
/// leaves the transaction unusable.
/// </summary>
public class Transaction : IDisposable
    , IKvTransaction
{
    private readonly Database _db;
    /// <summary>
    /// Running size estimate reported by Size. A KV put adds key+value+1, a delete adds key+1, a
    /// preloaded entry adds key+value, and typed ops add their computed Size. For example, putting
    /// a 4-byte key with a 10-byte value adds 15, and a later Put of the same key first subtracts
    /// those 15.
    /// </summary>
    private int _total;
    /// <summary>
    /// Prepended to every key sent to the database; keys in the pending collections are held
    /// without it.
    /// </summary>
    private byte? _prefix;
    /// <summary>
    /// Set by Dispose, and so by Commit; _CheckLive throws once it is true.
    /// </summary>
    private bool _dead;
    /// <summary>
    /// Gives direct access to the database, so anything done through it does not pass through the
    /// buffers below.
    /// </summary>
    public Database UnsafeDatabase => _db;

    HashSet<byte[]> _pending_deletes = new HashSet<byte[]>(ByteArrayEqualityComparer.Instance);
    /// <summary>
    /// Each value here holds one Retain taken by Put, released on overwrite, delete, Commit or
    /// Dispose.
    /// </summary>
    Dictionary<byte[], ByteBuffer> _pending_writes = new Dictionary<byte[], ByteBuffer>(ByteArrayEqualityComparer.Instance);
    /// <summary>
    /// Filled by Preload. The first TryGetValue of a key hands the entry out and removes it, so
    /// each preloaded value is returned at most once.
    /// </summary>
    Dictionary<byte[], ByteBuffer> _preloaded = new Dictionary<byte[], ByteBuffer>(ByteArrayEqualityComparer.Instance);

    internal Transaction(Database db, byte? prefix = null)
    {
        _db = db;
        _prefix = prefix;
    }

    // ===== Typed staging =====
    // Typed INSERTs buffered for commit. At commit they are enlisted in the
    // same write batch as the KV ops.
    readonly List<KeyValuePair<string, List<KeyValuePair<string, object>>>> _pending_typed = new();

    /// <summary>
    /// Validates, then copies the column array into a new list, so later changes to the caller's
    /// array do not reach the staged insert; element values, byte arrays included, are shared.
    /// Inserts are not keyed: two inserts of the same row both stay queued and are enlisted after
    /// all keyed ops at commit.
    /// </summary>
    public void EnlistTypedInsert(string table, params KeyValuePair<string, object>[] columns)
    {
        _CheckLive();
        TypedInsert.Validate(table, columns);
        _pending_typed.Add(new KeyValuePair<string, List<KeyValuePair<string, object>>>(
          table, new List<KeyValuePair<string, object>>(columns)));
        _total += TypedInsert.Size(table, columns);
    }

    /// <summary>
    /// Typed writes staged for commit, keyed rows and inserts combined.
    /// </summary>
    public int PendingTypedCount => _pending_typed.Count + _pending_keyed.Count;

    // Index changes go straight to the database, so they need a transaction
    // with nothing otherwise buffered.

    /// <summary>Drop the table's declared indexes.</summary>
    public void DropDeclaredIndexes(SchemaDefinition declared, string table)
    {
        // Index changes run on the database at once rather than in the batch, so they are refused
        // while anything is buffered that Commit would otherwise write.
        _CheckNoBufferedWrites();
        _db.DropDeclaredIndexes(declared, table);
    }

    /// <summary>Create the table's declared indexes.</summary>
    public void CreateDeclaredIndexes(SchemaDefinition declared, string table)
    {
        _CheckNoBufferedWrites();
        _db.CreateDeclaredIndexes(declared, table);
    }

    /// <summary>
    /// Preloaded values are not counted, since they are cached reads rather than writes.
    /// </summary>
    void _CheckNoBufferedWrites()
    {
        _CheckLive();
        if (_pending_deletes.Count
          + _pending_writes.Count
          + _pending_typed.Count
          + _pending_keyed.Count > 0)
            throw new InvalidOperationException(
              $"[sqlite/kv] an index change needs a transaction with no buffered writes. Commit first.");
    }

    // Stage a keyed op in its slot. A later op replaces the earlier one, but
    // only if it decides every table the replaced op decided.
    void _PutKeyed(string table, byte[] keyValue, KeyedTypedOp op)
    {
        // The slot joins table and hex key: table "users" with key {0x0A, 0xFF} gives "users", a
        // NUL character, then "0aff".
        var slot = _Slot(table, keyValue);
        // A replacement is allowed only when the new op decides a superset of the tables the
        // pending op decides, so no table that op would have written is dropped from the commit. A
        // plain upsert or delete decides nothing, so it can only replace an op that also decides
        // nothing.
        if (_pending_keyed.TryGetValue(slot, out var replaced)) {
            // Table names compare case-insensitively here, so "Child" and "child" count as one
            // table.
            var covered = new HashSet<string>(op.Decides, StringComparer.OrdinalIgnoreCase);
            foreach (var decided in replaced.Decides) {
                if (!covered.Contains(decided))
                    throw new InvalidOperationException(
                      $"a write of key {Convert.ToHexStringLower(keyValue)} in '{table}' would replace a pending op "
                      + $"that decides its rows in '{decided}', and this write does not; commit the pending op first");
            }
            // The replaced op's size comes out of _total before the new size is added, so the
            // total counts only the op that will be committed.
            _total -= replaced.Size;
        }
        // A replacing op gets a fresh, higher sequence number, so at commit it runs in the
        // position of its latest write, not the slot's first.
        op.Seq = ++_keyed_seq;
        op.Table = table;
        // Cloned so later changes to the caller's array cannot alter the key recorded on the op.
        op.Key = (byte[])keyValue.Clone();
        _pending_keyed[slot] = op;
        _total += op.Size;
    }

    // One keyed typed op - the last op wins its row, which is what makes a
    // put-or-delete transition of an entity safe inside one transaction.
    public void PutTyped(string table, string keyColumn, params KeyValuePair<string, object>[] columns)
    {
        _CheckLive();
        // ValidatePut returns the key value taken from the columns, and that value chooses the
        // slot.
        var key = TypedInsert.ValidatePut(table, keyColumn, columns);
        _PutKeyed(table, key, new KeyedUpsert(table, keyColumn, columns));
    }
    public void DeleteTyped(string table, string keyColumn, byte[] keyValue)
    {
        _CheckLive();
        // Only the table and key column are validated; the key value is used as given.
        TypedInsert.ValidateDelete(table, keyColumn);
        _PutKeyed(table, keyValue, new KeyedDelete(table, keyColumn, keyValue));
    }
    // a slot is its table and its key put together: keys are unique within
    // one table only
    static string _Slot(string table, byte[] key)
      => table + "\0" + Convert.ToHexStringLower(key);
    /// <summary>
    /// Base of every keyed op. Seq, Table and Key are set by _PutKeyed rather than by the
    /// constructor, so they are unset until the op is staged. ToPending and ToPendingStored throw
    /// by default. Subclasses override only the reader they can answer, and the rows kinds answer
    /// neither.
    /// </summary>
    abstract class KeyedTypedOp
    {
        internal long Seq;
        internal string Table;
        internal byte[] Key;
        internal abstract int Size { get; }
        /// <summary>
        /// Adds this op to the commit batch; Commit calls it once per op, in Seq order.
        /// </summary>
        internal abstract void EnlistOn(WriteBatch wb);
        // the tables this op replaces the rows of - a replacing write must
        // cover every one of them
        internal virtual IReadOnlyCollection<string> Decides => Array.Empty<string>();
        internal virtual PendingTypedOp ToPending()
          => throw new InvalidOperationException(
            $"'{Table}' has a pending PutRows or DeleteRows for key {Convert.ToHexStringLower(Key)}, and a pending typed read does not cover the rows kind");
        internal virtual PendingStoredRowsOp ToPendingStored()
          => throw new InvalidOperationException(
            $"'{Table}' has a pending op of another kind for key {Convert.ToHexStringLower(Key)}; TryGetPendingStoredRows reads only PutStoredRows and DeleteStoredRows");
        /// <summary>
        /// Clones byte-array values so a returned copy shares no blob with the staged op; any other
        /// value is passed on as the same object.
        /// </summary>
        internal static KeyValuePair<string, object> _CopyColumn(
          KeyValuePair<string, object> c) =>
          new(c.Key, c.Value is byte[] blob ? (byte[])blob.Clone() : c.Value);
    }

    /// <summary>
    /// Keeps its own list of the columns, and its size is computed once, at construction.
    /// </summary>
    sealed class KeyedUpsert : KeyedTypedOp
    {
        readonly string _table;
        readonly string _keyColumn;
        readonly List<KeyValuePair<string, object>> _columns;
        readonly int _size;
        internal KeyedUpsert(string table, string keyColumn,
          KeyValuePair<string, object>[] columns)
        {
            _table = table;
            _keyColumn = keyColumn;
            _columns = new List<KeyValuePair<string, object>>(columns);
            _size = TypedInsert.Size(table, columns);
        }

        internal override int Size => _size;

        /// <summary>
        /// Hands out a fresh array with blob values cloned, so the caller cannot change what Commit
        /// will write.
        /// </summary>
        internal override PendingTypedOp ToPending()
        {
            var copy = new KeyValuePair<string, object>[_columns.Count];
            for (int i = 0; i < copy.Length; i++)
                copy[i] = _CopyColumn(_columns[i]);
            return new PendingTypedOp((byte[])Key.Clone(),
              PendingTypedKind.Upsert, copy);
        }

        internal override void EnlistOn(WriteBatch wb)
          => wb.EnlistValidatedTypedUpsert(_table, _keyColumn, _columns);
    }

    /// <summary>
    /// Size 0: a delete adds nothing to _total, and replacing an upsert with it takes the upsert's
    /// size back out.
    /// </summary>
    sealed class KeyedDelete : KeyedTypedOp
    {
        readonly string _table;
        readonly string _keyColumn;
        readonly byte[] _keyValue;
        internal KeyedDelete(string table, string keyColumn, byte[] keyValue)
        {
            _table = table;
            _keyColumn = keyColumn;
            _keyValue = keyValue;
        }

        internal override int Size => 0;

        /// <summary>
        /// Reported as a Delete with no columns.
        /// </summary>
        internal override PendingTypedOp ToPending() => new PendingTypedOp(
          (byte[])Key.Clone(), PendingTypedKind.Delete,
          Array.Empty<KeyValuePair<string, object>>());

        internal override void EnlistOn(WriteBatch wb)
          => wb.EnlistValidatedTypedDelete(_table, _keyColumn, _keyValue);
    }

    // A record with its child rows and side blob, written as one keyed op.
    sealed class KeyedRowsUpsert : KeyedTypedOp
    {
        readonly string _table;
        readonly string _keyColumn;
        readonly List<KeyValuePair<string, object>> _columns;
        readonly RowsPut _rows;
        /// <summary>
        /// The key column's value is swapped for rows.Key, so the parent row carries the key held
        /// by the rows object. Size counts the columns as passed plus the rows' own size.
        /// </summary>
        internal KeyedRowsUpsert(string table, string keyColumn,
          KeyValuePair<string, object>[] columns, RowsPut rows)
        {
            _table = table;
            _keyColumn = keyColumn;
            _columns = new List<KeyValuePair<string, object>>(columns.Length);
            foreach (var c in columns)
                _columns.Add(c.Key == keyColumn
                  ? new KeyValuePair<string, object>(c.Key, rows.Key)
                  : c);
            _rows = rows;
            Size = TypedInsert.Size(table, columns) + rows.Size;
        }

        internal override int Size { get; }
        internal override IReadOnlyCollection<string> Decides
        {
            get
            {
                // The tables decided are every child table, plus the side blob table unless the
                // mode is Keep.
                var decides = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var child in _rows.Children) decides.Add(child.Table);
                // For example, children in tables "a" and "b", with a side table "s" in any mode
                // but Keep, decide all three tables; with Keep they decide only "a" and "b".
                if (_rows.Side.Mode != SideBlobMode.Keep) decides.Add(_rows.Side.Table);
                return decides;
            }
        }

        internal override void EnlistOn(WriteBatch wb)
          => wb.EnlistValidatedRowsUpsert(_table, _keyColumn, _columns, _rows);
    }

    /// <summary>
    /// Left unsealed so the stored-rows delete can reuse its Decides, its enlist step and its zero
    /// size.
    /// </summary>
    class KeyedRowsDelete : KeyedTypedOp
    {
        readonly string _table;
        readonly string _keyColumn;
        readonly RowsDelete _rows;
        internal KeyedRowsDelete(string table, string keyColumn, RowsDelete rows)
        {
            _table = table;
            _keyColumn = keyColumn;
            _rows = rows;
        }

        internal override int Size => 0;
        internal override IReadOnlyCollection<string> Decides
        {
            get
            {
                var decides = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Only the first element of each dependent pair is a decided table: dependents
                // ("a", "x") and ("b", "y") decide "a" and "b".
                foreach (var dependent in _rows.Dependents) decides.Add(dependent.Item1);
                return decides;
            }
        }

        internal override void EnlistOn(WriteBatch wb)
          => wb.EnlistValidatedRowsDelete(_table, _keyColumn, _rows);
    }

    // A record with its stored child rows, written as one keyed op; a read
    // on this transaction sees what it writes.
    sealed class KeyedStoredRowsUpsert : KeyedTypedOp
    {
        readonly string _table;
        readonly string _keyColumn;
        readonly List<KeyValuePair<string, object>> _columns;
        readonly StoredRowsPut _rows;
        /// <summary>
        /// As with the rows upsert, the key column's value is swapped for rows.Key and Size adds
        /// the rows' size to the columns' size.
        /// </summary>
        internal KeyedStoredRowsUpsert(string table, string keyColumn,
          KeyValuePair<string, object>[] columns, StoredRowsPut rows)
        {
            _table = table;
            _keyColumn = keyColumn;
            _columns = new List<KeyValuePair<string, object>>(columns.Length);
            foreach (var c in columns)
                _columns.Add(c.Key == keyColumn
                  ? new KeyValuePair<string, object>(c.Key, rows.Key)
                  : c);
            _rows = rows;
            Size = TypedInsert.Size(table, columns) + rows.Size;
        }

        internal override int Size { get; }
        /// <summary>
        /// Only child tables are decided; this op has no side blob.
        /// </summary>
        internal override IReadOnlyCollection<string> Decides
        {
            get
            {
                var decides = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var child in _rows.Children) decides.Add(child.Table);
                return decides;
            }
        }

        internal override PendingTypedOp ToPending() => throw new InvalidOperationException(
          $"'{Table}' has a pending PutStoredRows for this key; read it with TryGetPendingStoredRows");

        internal override PendingStoredRowsOp ToPendingStored()
        {
            var columns = new KeyValuePair<string, object>[_columns.Count];
            for (int i = 0; i < columns.Length; i++)
                columns[i] = _CopyColumn(_columns[i]);
            // the child rows and their interned columns are copied too, so a
            // caller mutating what it is handed back cannot change the op
            // staged on this transaction.
            var children = new StoredChildRows[_rows.Children.Count];
            for (int c = 0; c < children.Length; c++)
            {
                var child = _rows.Children[c];
                // One column array per child row: 3 rows of 2 columns give copy[0] to copy[2],
                // each of length 2.
                var copy = new KeyValuePair<string, object>[child.Rows.Count][];
                for (int r = 0; r < copy.Length; r++)
                {
                    copy[r] = new KeyValuePair<string, object>[child.Rows[r].Length];
                    for (int j = 0; j < copy[r].Length; j++)
                        copy[r][j] = _CopyColumn(child.Rows[r][j]);
                }
                // `with` copies the child and replaces only Rows and Interned; its other members
                // keep the same values and references.
                children[c] = child with
                {
                    Rows = copy,
                    Interned = new List<InternedColumn>(child.Interned),
                };
            }
            return new PendingStoredRowsOp((byte[])Key.Clone(),
              PendingTypedKind.Upsert, columns, children);
        }

        internal override void EnlistOn(WriteBatch wb)
          => wb.EnlistValidatedStoredRowsUpsert(_table, _keyColumn, _columns, _rows);
    }

    /// <summary>
    /// Differs from the rows delete only in answering TryGetPendingStoredRows rather than throwing
    /// from it.
    /// </summary>
    sealed class KeyedStoredRowsDelete : KeyedRowsDelete
    {
        internal KeyedStoredRowsDelete(string table, string keyColumn,
          RowsDelete rows) : base(table, keyColumn, rows)
        { }

        internal override PendingTypedOp ToPending() => throw new InvalidOperationException(
          $"'{Table}' has a pending DeleteStoredRows for this key; read it with TryGetPendingStoredRows");

        /// <summary>
        /// Reported as a Delete with no columns and no children.
        /// </summary>
        internal override PendingStoredRowsOp ToPendingStored() => new PendingStoredRowsOp(
          (byte[])Key.Clone(), PendingTypedKind.Delete,
          Array.Empty<KeyValuePair<string, object>>(),
          Array.Empty<StoredChildRows>());
    }

    // keyed by (table, key): keys are unique within one table only - one
    // transaction commits rows of many tables
    readonly Dictionary<string, KeyedTypedOp> _pending_keyed
      = new Dictionary<string, KeyedTypedOp>(StringComparer.Ordinal);
    // Staged order across keyed ops: commit sorts by it, first op first
    long _keyed_seq;

    // the staged op a read would see for this key
    public bool TryGetPendingTyped(string table, byte[] key, out PendingTypedOp op)
    {
        _CheckLive();
        if (!_pending_keyed.TryGetValue(_Slot(table, key),
          out var pending))
        { op = default; return false; }

        // When the slot holds a rows or stored-rows op, this throws rather than returning false,
        // so a caller never takes such a key for unstaged.
        op = pending.ToPending();
        return true;
    }

    /// <summary>Every staged op on a table, unordered.</summary>
    public IReadOnlyList<PendingTypedOp> PendingTyped(string table)
    {
        // Scans every slot, and a matching op of a rows kind throws through ToPending. The table
        // test is ordinal and case-sensitive, unlike Decides.
        _CheckLive();
        var ops = new List<PendingTypedOp>();
        foreach (var pending in _pending_keyed.Values)
            if (pending.Table == table) ops.Add(pending.ToPending());
        return ops;
    }

    /// <summary>
    /// Read from the connection's committed view. The buffer is not visible
    /// here; it is at commit.
    /// </summary>
    public bool TryQueryRowCommitted(string sql, byte[] pk, int valueColumns,
      out object[] values, out byte[] blob)
      => _db.TryQueryRow(sql, pk, valueColumns, out values, out blob);

    /// <summary>
    /// Appends one count column per child after the caller's columns. For example, 2 columns and
    /// children with 3 and 0 rows give 4 columns, the last two holding 3L and 0L. The result is a
    /// new array, so the caller's array is unchanged.
    /// </summary>
    public void PutRows(string table, string keyColumn, KeyValuePair<string, object>[] columns,
      IReadOnlyList<ChildRows> children, SideBlob blob)
    {
        _CheckLive();
        // each child's row count goes on the parent row
        if (columns != null && children != null) {
            var withCounts = new KeyValuePair<string, object>[columns.Length + children.Count];
            columns.CopyTo(withCounts, 0);
            for (int i = 0; i < children.Count; i++)
                withCounts[columns.Length + i] = new KeyValuePair<string, object>(
                  children[i].CountColumn, (long)children[i].Rows.Count);
            columns = withCounts;
        }
        var key = TypedInsert.ValidatePut(table, keyColumn, columns);
        var rows = RowsPut.For(table, key, children, blob);
        _PutKeyed(table, key, new KeyedRowsUpsert(table, keyColumn, columns, rows));
    }

    /// <summary>
    /// After the table and key column are validated, the key is used as given, and the dependents
    /// become the tables this delete decides.
    /// </summary>
    public void DeleteRows(string table, string keyColumn, byte[] key,
      IReadOnlyList<(string, string)> dependents)
    {
        _CheckLive();
        TypedInsert.ValidateDelete(table, keyColumn);
        var rows = RowsDelete.For(key, dependents);
        _PutKeyed(table, key, new KeyedRowsDelete(table, keyColumn, rows));
    }

    /// <summary>
    /// Unlike PutRows, no count columns are added and there is no side blob.
    /// </summary>
    public void PutStoredRows(string table, string keyColumn, KeyValuePair<string, object>[] columns,
      IReadOnlyList<StoredChildRows> children)
    {
        _CheckLive();
        var key = TypedInsert.ValidatePut(table, keyColumn, columns);
        var rows = StoredRowsPut.For(table, key, children);
        _PutKeyed(table, key, new KeyedStoredRowsUpsert(table, keyColumn, columns, rows));
    }

    /// <summary>
    /// Staged as a stored-rows delete, so TryGetPendingStoredRows can report it, unlike a
    /// DeleteRows op.
    /// </summary>
    public void DeleteStoredRows(string table, string keyColumn, byte[] key,
      IReadOnlyList<(string, string)> dependents)
    {
        _CheckLive();
        TypedInsert.ValidateDelete(table, keyColumn);
        var rows = RowsDelete.For(key, dependents);
        _PutKeyed(table, key, new KeyedStoredRowsDelete(table, keyColumn, rows));
    }

    public bool TryGetPendingStoredRows(string table, byte[] key, out PendingStoredRowsOp op)
    {
        _CheckLive();
        if (!_pending_keyed.TryGetValue(_Slot(table, key), out var pending))
        { op = default; return false; }

        // Throws when the slot holds any op other than the two stored-rows kinds.
        op = pending.ToPendingStored();
        return true;
    }

    public List<object[]> QueryRowsCommitted(string sql, byte[] pk, int columns)
      => _db.QueryRows(sql, pk, columns);

    /// <summary>
    /// A whole record - the parent row and its children - read from the
    /// connection's committed view.
    /// </summary>
    public RecordRows QueryRecordCommitted(string parentSql, int parentColumns,
      IReadOnlyList<ChildQuery> children, byte[] pk)
      => _db.QueryRecord(parentSql, parentColumns, children, pk);

    /// <summary>
    /// The same read with no list behind it: <paramref name="read"/> drives the
    /// cursors over the record's committed rows.
    /// </summary>
    public T ReadRecordCommitted<T>(string parentSql,
      IReadOnlyList<ChildQuery> children, byte[] pk, Func<RecordCursor, T> read)
      => _db.ReadRecord(parentSql, children, pk, read);

    /// <summary>
    /// Committed key column values of a table, after <paramref name="after"/>
    /// and up to <paramref name="limit"/>.
    /// </summary>
    public List<byte[]> TypedKeysCommitted(string table, string keyColumn,
      byte[] after, int limit)
      => _db.TypedKeys(table, keyColumn, after, limit);

    /// <summary>
    /// Takes its own Retain on val, so the caller's reference stays the caller's. Any buffered or
    /// preloaded value for the key is released first and its bytes subtracted.
    /// </summary>
    public void Put(byte[] key, ByteBuffer val)
    {
        _CheckLive();
        _pending_deletes.Remove(key);
        _ReleaseIfPresent(_pending_writes, key);
        _ReleaseIfPresent(_preloaded, key);

        // This retained reference is held until an overwrite, delete, Commit or Dispose releases
        // it.
        _pending_writes[key] = val.Retain();

        // adjust total size
        _total += key.Length + val.Length + 1;
    }

    /// <summary>
    /// Drops any buffered or preloaded value for the key. The key then hides the committed value
    /// from every read and enumeration here until a later Put removes it.
    /// </summary>
    public void Delete(byte[] key)
    {
        _CheckLive();
        _ReleaseIfPresent(_pending_writes, key);
        _ReleaseIfPresent(_preloaded, key);

        _pending_deletes.Add(key);

        // adjust total size
        _total += key.Length + 1;
    }

    /// <summary>
    /// Subtracts the entry's bytes from _total, releases the held reference and removes the entry.
    /// </summary>
    void _ReleaseIfPresent(Dictionary<byte[], ByteBuffer> dict, byte[] key)
    {
        if (dict.TryGetValue(key, out var existing)) {
            _total -= key.Length + existing.Length + 1;
            existing.Release();
            dict.Remove(key);
        }
    }

    /// <summary>
    /// With no arguments, loads everything under the transaction prefix, or under an empty prefix
    /// when there is none. Each sub-prefix byte is placed after the transaction prefix: prefix 0x05
    /// with sub-prefixes 0x01 and 0x02 loads keys starting 05 01 and 05 02.
    /// </summary>
    public void Preload(params byte[] subprefixes)
    {
        _CheckLive();
        if (subprefixes == null || subprefixes.Length == 0) {
            _PreloadPrefix(_prefix.HasValue ? new[] { _prefix.Value } : Array.Empty<byte>());
            return;
        }

        foreach (var sub in subprefixes) {
            var prefix = _prefix.HasValue ? new[] { _prefix.Value, sub } : new[] { sub };
            _PreloadPrefix(prefix);
        }
    }

    void _PreloadPrefix(byte[] prefix)
    {
        int preloadedCount = 0;
        // An entry whose key was already deleted, written or preloaded here is released at once,
        // so the buffered state wins.
        foreach (var kv in _db.LoadPrefixedBy(prefix)) {
            // skip keys this transaction has already deleted, written or preloaded
            if (_pending_deletes.Contains(kv.Key) || _pending_writes.ContainsKey(kv.Key) || _preloaded.ContainsKey(kv.Key)) {
                kv.Value.Release();
            } else {
                _preloaded[kv.Key] = kv.Value;
                // Preloaded bytes count toward Size even though Commit does not write them.
                _total += kv.Key.Length + kv.Value.Length;
                preloadedCount++;
            }
        }
    }

    public int Size => _total;
    /// <summary>
    /// Preloaded entries are not ops and are left out.
    /// </summary>
    public int OpCount => _pending_deletes.Count + _pending_writes.Count + _pending_typed.Count + _pending_keyed.Count;

    /// <summary>
    /// Lookup order is pending deletes, pending writes, preloaded values, then the database with
    /// the prefix added. A hit in deletes returns false even if the database has a value. A
    /// preloaded value is copied out, released and removed, so a second read of that key goes to
    /// the database.
    /// </summary>
    public bool TryGetValue(byte[] key, out byte[] val)
    {
        _CheckLive();
        val = null;

        if ((_pending_deletes.Count > 0) && (_pending_deletes.Contains(key)))
            return false;

        if ((_pending_writes.Count > 0) && _pending_writes.TryGetValue(key, out var written_val)) {
            // ToArray yields a separate array, and the buffered value stays retained and in place.
            val = written_val.ToArray();
            return true;
        }

        if ((_preloaded.Count > 0) && _preloaded.TryGetValue(key, out var preloaded_val)) {
            val = preloaded_val.ToArray();
            preloaded_val.Release();
            _preloaded.Remove(key);
            return true;
        }

        key = KeySpaceUtils.PrefixKey(_prefix, key);

        // Only the database lookup is timed.
        _sw.Start();
        var res = _db.TryGetValue(key, out val);
        _sw.Stop();
        return res;
    }

    /// <summary>
    /// The caller owns the returned reference. A buffered write gets an extra Retain. A preloaded
    /// value's own reference passes to the caller, since the entry is removed without a Release.
    /// </summary>
    public bool TryGetValue(byte[] key, out ByteBuffer val)
    {
        _CheckLive();
        val = null;

        if (_pending_deletes.Count > 0 && _pending_deletes.Contains(key))
            return false;

        if (_pending_writes.Count > 0 && _pending_writes.TryGetValue(key, out val)) {
            val.Retain();
            return true;
        }

        if (_preloaded.Count > 0 && _preloaded.TryGetValue(key, out val)) {
            _preloaded.Remove(key);
            return true;
        }

        key = KeySpaceUtils.PrefixKey(_prefix, key);

        _sw.Start();
        var res = _db.TryGetValue(key, out val);
        _sw.Stop();
        return res;
    }

    /// <summary>
    /// Yields committed entries first, skipping keys deleted or rewritten here, then buffered
    /// writes whose bare keys start with prefix. Committed entries keep the key as the database
    /// returns it; buffered ones carry bare keys. Each yielded buffer carries a reference for the
    /// caller, and skipped ones are released here. As an iterator, it does nothing until
    /// enumerated.
    /// </summary>
    public IEnumerable<KeyValuePair<byte[], ByteBuffer>> LoadPrefixedByUnordered(byte[] prefix)
    {
        _CheckLive();
        _sw.Start();

        // first, grab from the DB
        foreach (var it in _db.LoadPrefixedBy(KeySpaceUtils.PrefixKey(_prefix, prefix))) {
            // The pending sets hold keys without the transaction prefix.
            var bare = KeySpaceUtils.StripPrefix(_prefix, it.Key);
            if (_pending_deletes.Count > 0 && _pending_deletes.Contains(bare))
                it.Value.Release();
            else if (_pending_writes.Count > 0 && _pending_writes.ContainsKey(bare))
                it.Value.Release();
            else
                yield return it;
        }

        // and, the buffered transaction data
        foreach (var it in _pending_writes) {
            if (_PrefixMatch(it.Key, prefix)) {
                it.Value.Retain();
                yield return it;
            }
        }
        _sw.Stop();
    }

    /// <summary>
    /// An empty prefix matches every key; a key shorter than the prefix never matches.
    /// </summary>
    private bool _PrefixMatch(byte[] key, byte[] prefix) {
        if (key.Length < prefix.Length)
            return false;
        for (int i = 0; i < prefix.Length; i++) {
            if (key[i] != prefix[i])
                return false;
        }
        return true;
    }

    /// <summary>
    /// Both enumerate the live collections, so staging ops while iterating them throws from the
    /// collection.
    /// </summary>
    public IEnumerable<byte[]> PendingDeleteKeys { get { foreach (var key in _pending_deletes) yield return key; } }
    public IEnumerable<byte[]> PendingWriteKeys { get { foreach (var it in _pending_writes) yield return it.Key; } }
    void _CheckLive()
    {
        if (_dead)
            throw new KvLifecycleException("transaction has already been committed or disposed");
    }

    /// <summary>
    /// If nothing is staged, no batch is written, but the finally still disposes, so an empty
    /// commit also ends the transaction. The batch holds KV deletes, then prefixed KV puts, then
    /// keyed ops by Seq, then typed inserts. Dispose runs whether the write succeeds or throws.
    /// </summary>
    public void Commit(bool trace = false)
    {
        _CheckLive();
        _sw.Start();

        try {

            if (_pending_deletes.Count + _pending_writes.Count + _pending_typed.Count + _pending_keyed.Count == 0)
                return;

            // A trace is also written whenever preloaded values were left unread.
            if (trace || _preloaded.Count > 0)
                Base.Log.WriteTrace("[transactionaldb] committing {0} writes, {1} deletes, {2} typed rows. {3} preloaded keys not used",
                  _pending_writes.Count, _pending_deletes.Count, _pending_typed.Count + _pending_keyed.Count, _preloaded.Count);

            // KV ops, keyed typed ops (in their staged order) and typed
            // inserts go into one write batch
            using (var wb = new WriteBatch()) {
                foreach (var key in _pending_deletes)
                    wb.Delete(KeySpaceUtils.PrefixKey(_prefix, key));
                foreach (var it in _pending_writes) {
                    wb.Put(KeySpaceUtils.PrefixKey(_prefix, it.Key), it.Value);
                    // The batch receives the value before this transaction drops its own
                    // reference.
                    it.Value.Release();
                }
                // Cleared so Dispose does not release the same values again.
                _pending_writes.Clear();
                var keyed_in_order = new List<KeyedTypedOp>(_pending_keyed.Values);
                // Dictionary order is not staging order, hence the sort: ops staged with Seq 3, 1
                // and 2 are enlisted as 1, 2, 3.
                keyed_in_order.Sort((x, y) => x.Seq.CompareTo(y.Seq));
                foreach (var op in keyed_in_order)
                    op.EnlistOn(wb);
                foreach (var it in _pending_typed)
                    wb.EnlistValidatedTypedInsert(it.Key, it.Value);
                // If Write throws, the using block still disposes the batch and the finally
                // disposes this transaction.
                _db.Write(wb);
            }

        } finally {
            Dispose();
        }

        _sw.Stop();
    }

    #region IDisposable Support

    // These timers can be used to track how long is spent within the transaction IO code
    Stopwatch _sw = new Stopwatch();
    /// <summary>
    /// Adds up time across reads, enumeration and commit; nothing here resets it.
    /// </summary>
    public double ElapsedMilliseconds { get => _sw.ElapsedMilliseconds; }

    /// <summary>
    /// Releases every reference the transaction still holds and empties every buffer. A second call
    /// finds the collections empty and does nothing more. It does not run _CheckLive.
    /// </summary>
    public void Dispose()
    {
        _dead = true;
        _pending_deletes.Clear();
        foreach (var b in _pending_writes)
            b.Value.Release();
        _pending_writes.Clear();
        foreach (var b in _preloaded)
            b.Value.Release();
        _preloaded.Clear();
        _pending_typed.Clear();
        _pending_keyed.Clear();
    }

    #endregion
}
