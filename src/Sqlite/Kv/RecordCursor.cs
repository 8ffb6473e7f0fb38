using System.Diagnostics;
using Microsoft.Data.Sqlite;
using SQLitePCL;
using static SQLitePCL.raw;

namespace Sqlite.Kv;

/// <summary>
/// Reads what a parent query gave back. The parent row is the current one, until the step
/// after the last row; <tt>Child(n)</tt> reads child leg <tt>n</tt> off the current parent,
/// and taking the next child retires the one before rather than growing with the cursor.
/// </summary>
public abstract class RowReader
{
    /// <summary>
    /// Null between a reset and the next start. Every accessor dereferences it unchecked, so read
    /// columns only after a step has returned true.
    /// </summary>
    private protected sqlite3_stmt? _row;

    /// <summary>Whether column <tt>i</tt> of the current row is null.</summary>
    public bool IsNull(int i) => raw.sqlite3_column_type(_row!, i) == SQLITE_NULL;

    /// <summary>Column <tt>i</tt> as an integer.</summary>
    public long Int64(int i) => raw.sqlite3_column_int64(_row!, i);

    /// <summary>Column <tt>i</tt> as a real number.</summary>
    public double Double(int i) => raw.sqlite3_column_double(_row!, i);

    /// <summary>Column <tt>i</tt> as UTF-8 text.</summary>
    public string Text(int i) => raw.sqlite3_column_text(_row!, i).utf8_to_string();

    /// <summary>Column <tt>i</tt> as the bytes it holds.</summary>
    public byte[] Blob(int i) => raw.sqlite3_column_blob(_row!, i).ToArray();
}

/// <summary>
/// One get, or one batch op: a parent statement and its children, stepped together.
///
/// Statements are kept in the connection's cache by their text, up to the cache's bound;
/// past it they are prepared for this use and disposed on <see cref="Reset"/>. A cached
/// statement used again before the reset is reset on its next bind rather than left holding
/// its read transaction.
/// </summary>
public sealed class RecordCursor : RowReader
{
    /// <summary>
    /// The cache dictionary belongs to the connection and is shared by every cursor built on it.
    /// This cursor only adds to it, up to _max entries.
    /// </summary>
    readonly SQLitePCL.sqlite3 _db;
    readonly Dictionary<string, sqlite3_stmt> _cache;
    readonly int _max, _timeoutSeconds;
    /// <summary>
    /// Cached statements this cursor has bound since its last Reset. Reset rewinds them but does
    /// not dispose them, because the cache still owns them.
    /// </summary>
    readonly List<sqlite3_stmt> _used = [];
    /// <summary>
    /// Statements prepared past the cache bound. This cursor owns them, and Reset disposes them.
    /// </summary>
    readonly List<sqlite3_stmt> _uncached = [];
    /// <summary>
    /// A single reader reused for every leg. Opening a new leg retires the one before it.
    /// </summary>
    readonly ChildReader _child = new();
    IReadOnlyList<ChildQuery>? _children;
    byte[]? _pk;

    internal RecordCursor(SQLitePCL.sqlite3 db, Dictionary<string, sqlite3_stmt> cache, int max, int timeoutSeconds)
            => (_db, _cache, _max, _timeoutSeconds) = (db, cache, max, timeoutSeconds);

    /// <summary>
    /// The current parent's children for leg <tt>child</tt>, bound as its own statement. A
    /// leg whose count is already known zero comes back empty without running its query.
    /// </summary>
    public ChildReader Child(int child)
    {
        // The count is read from the current parent row, so Start must have returned true, or Step
        // must be on a row.
        var countIndex = _children![child].CountIndex;
        // A null count means the count is unknown, so the leg's query still runs. Only a stored
        // zero skips it.
        if (!IsNull(countIndex) && Int64(countIndex) == 0)
        {
            _child.Open(null, this);
            return _child;
        }

        // The child statement is bound with the same parent key as the parent query.
        _child.Open(_Bound(_children[child].Sql), this);
        return _child;
    }

    /// <summary>
    /// The key is kept so that _Bound can bind it to every child statement as well. False means the
    /// parent query gave no row.
    /// </summary>
    internal bool Start(string parentSql, IReadOnlyList<ChildQuery> children, byte[] pk)
    {
        _children = children;
        _pk = pk;
        _row = _Bound(parentSql);
        return Step(_row, first: true);
    }

    /// <summary>
    /// Resets and unbinds every cached statement this cursor touched and disposes the
    /// uncached ones, so the reader that cached them can run its next statement rather than
    /// hit a read transaction left open between exhausting a cursor and Dispose
    /// (SQLITE_LOCKED): a reset statement holds nothing.
    /// </summary>
    internal void Reset()
    {
        // A reset releases the read transaction that a stepped statement holds. Clearing the
        // bindings drops the reference to the key array.
        foreach (var st in _used)
        {
            raw.sqlite3_reset(st);
            raw.sqlite3_clear_bindings(st);
        }
        _used.Clear();
        foreach (var st in _uncached)
            st.Dispose();
        _uncached.Clear();
        _row = null;
        // A reader kept from before this reset is detached, so its next Step returns false instead
        // of stepping a disposed or rebound statement.
        _child.Open(null, null);
        _children = null;
        _pk = null;
    }

    sqlite3_stmt _Bound(string sql)
    {
        // A statement is keyed by its exact text, so two texts that differ only in spacing are
        // prepared and cached separately.
        if (!_cache.TryGetValue(sql, out var st))
        {
            // 5/6/262: another connection is writing, the store's own connection waits
            // rather than surfacing a lock error to the caller.
            var rc = raw.sqlite3_prepare_v2(_db, sql, out st);
            // The clock starts on the first busy result, so a prepare that succeeds at once never
            // allocates a stopwatch.
            Stopwatch? waited = null;
            while (_IsBusy(rc))
            {
                if (!_WaitsMore(waited ??= Stopwatch.StartNew())) break;
                // A failed prepare may still have handed back a statement handle. It is released
                // before the retry overwrites it.
                st?.Dispose();
                Thread.Sleep(150);
                rc = raw.sqlite3_prepare_v2(_db, sql, out st);
            }
            _Check(rc);
            // Past the bound the statement is still good, just not kept: a many-shape
            // ledger folds more distinct shapes than the cache is sized for, and the
            // overflow reads as a throughput drop rather than an error.
            if (_cache.Count < _max) _cache[sql] = st; else _uncached.Add(st);
        }
        // An uncached statement is prepared fresh on each call, so it never needs resetting here
        // and is already tracked for disposal.
        if (!_uncached.Contains(st))
        {
            // The same cached text bound twice in one use, such as a leg read again, is rewound
            // before it is rebound.
            if (_used.Contains(st)) raw.sqlite3_reset(st);
            else _used.Add(st);
        }
        // Parameter 1 is always the key. Every parent and child query takes it as its first
        // parameter.
        _Check(raw.sqlite3_bind_blob(st, 1, _pk!));
        return st;
    }

    /// <summary>
    /// Only the first step of a statement waits on a lock. A busy result later in the rows is
    /// raised through _Check.
    /// </summary>
    internal bool Step(sqlite3_stmt st, bool first)
    {
        var rc = raw.sqlite3_step(st);
        if (first)
        {
            Stopwatch? waited = null;
            while (_IsBusy(rc))
            {
                if (!_WaitsMore(waited ??= Stopwatch.StartNew())) break;
                // A statement that returned busy is reset before it is stepped again, so it
                // restarts from its first row.
                raw.sqlite3_reset(st);
                Thread.Sleep(150);
                rc = raw.sqlite3_step(st);
            }
        }
        // SQLITE_DONE passes _Check silently and returns false. Any other code throws.
        if (rc == SQLITE_ROW) return true;
        _Check(rc);
        return false;
    }

    // 0 waits forever rather than not at all, so an unset option can't turn a busy database
    // into an immediate failure.
    bool _WaitsMore(Stopwatch waited) => _timeoutSeconds == 0 || waited.ElapsedMilliseconds < _timeoutSeconds * 1000L;

    /// <summary>
    /// SQLITE_LOCKED_SHAREDCACHE is an extended code. It is listed so that it is treated like the
    /// plain codes.
    /// </summary>
    static bool _IsBusy(int rc)
        => rc == SQLITE_BUSY || rc == SQLITE_LOCKED || rc == SQLITE_LOCKED_SHAREDCACHE;

    void _Check(int rc) => SqliteException.ThrowExceptionForRC(rc, _db);
}

/// <summary>
/// One child leg's rows for the current parent, stepped off a statement the owning
/// <see cref="RecordCursor"/> bound. Shares that cursor's row accessors; unlike the parent it
/// does not advance the cursor.
/// </summary>
public sealed class ChildReader : RowReader
{
    sqlite3_stmt? _st;
    RecordCursor? _owner;
    bool _stepped;

    // _row set only once a row comes, so a reader that skipped the leg and went on to the
    // next parent answers as an empty child rather than the one before it.
    internal void Open(sqlite3_stmt? st, RecordCursor? owner)
            => (_st, _owner, _row, _stepped) = (st, owner, null, false);

    /// <summary>Steps to the next child row; false at the end of this parent's children.</summary>
    public bool Step()
    {
        // A skipped leg, a known-zero leg or a leg already exhausted all return false here without
        // touching a statement.
        if (_st is null) return false;
        // Only the first step of a leg may wait out a lock, matching the parent's rule.
        var first = !_stepped;
        _stepped = true;
        if (_owner!.Step(_st, first))
        {
            _row = _st;
            return true;
        }
        // Dropping the statement makes every later Step return false without stepping it past its
        // end again.
        _st = null;
        _row = null;
        return false;
    }
}
