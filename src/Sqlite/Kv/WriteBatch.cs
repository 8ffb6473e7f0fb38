/*
 * Collects key-value and typed table writes in order into a list of pending operations, for a
 * database to apply when it commits its write transaction. Raw puts and deletes have their keys
 * passed through KeySpaceUtils.PrefixKey with the batch's optional prefix before they are stored.
 * Typed operations are kept as table, key column and column values, along with any row payload.
 * Every enlisting method throws InvalidOperationException once Dispose has run, and Dispose also
 * empties the queue.
 */
using Base;

using System;
using System.Collections.Generic;
using System.Text;

namespace Sqlite.Kv;

public class WriteBatch : IDisposable
{
    internal enum OpKind { Put, Delete, TypedInsert, TypedUpsert, TypedDelete, RowsUpsert, RowsDelete, StoredRowsUpsert }
    /// <summary>
    /// One record serves every OpKind, and each enlisting method sets only the fields its kind
    /// uses, so the other reference fields stay null.
    /// </summary>
    internal struct Op {
        public OpKind Kind;
        // KV ops
        public byte[] Key;
        public byte[] Val;
        // Typed ops
        public string Table;
        public List<KeyValuePair<string, object>> Columns;
        public string KeyColumn;
        public object KeyValue;
        public RowsPut RowsPut;
        public RowsDelete RowsDelete;
        public StoredRowsPut StoredPut;
    }

    /// <summary>
    /// Kept in the order the calls were made.
    /// </summary>
    internal readonly List<Op> _ops = [];
    internal byte? _prefix;
    /// <summary>
    /// Only Put updates this and _count. The sum uses the key length after prefixing plus the value
    /// length, so a 4-byte stored key with a 10-byte value adds 14.
    /// </summary>
    internal int _totalbytes;
    internal int _count;
    internal bool _disposed;

    public WriteBatch(byte? prefix = null)
    {
        _prefix = prefix;
    }

    public byte? InternalPrefix => _prefix;

    /// <summary>
    /// The string overloads encode text as UTF-8 and then funnel into Put(byte[], ByteBuffer).
    /// </summary>
    public void Put(string key, ByteBuffer val) => Put(Encoding.UTF8.GetBytes(key), val);
    public void Put(string key, byte[] val) => Put(Encoding.UTF8.GetBytes(key), ByteBuffer.Get(val));
    public void Put(string key, string val) => Put(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(val));
    public void Put(byte[] key, byte[] val) => Put(key, ByteBuffer.Get(val));
    public void Put(byte[] key, string val) => Put(key, Encoding.UTF8.GetBytes(val));

    /// <summary>
    /// Put a key/value pair into the database.
    /// Data become visible only when the write transaction is committed.
    /// </summary>
    /// <param name="key"></param>
    /// <param name="val"></param>
    /// <exception cref="InvalidOperationException"></exception>
    public void Put(byte[] key, ByteBuffer val)
    {
        if (_disposed) { throw new InvalidOperationException();}
        // Prefixing happens before the op is stored and before the key's length is added to the
        // total.
        key = KeySpaceUtils.PrefixKey(_prefix, key);

        _ops.Add(new Op { Kind = OpKind.Put, Key = key, Val = val.ToArray() });
        _totalbytes += val.Length + key.Length;
        _count++;
    }

    public void Delete(string key) => Delete(Encoding.UTF8.GetBytes(key));
    public void Delete(byte[] key)
    {
        if (_disposed) { throw new InvalidOperationException();}
        // Deletes are prefixed the same way as puts, so they target the same keys, but they leave
        // _totalbytes and _count unchanged.
        key = KeySpaceUtils.PrefixKey(_prefix, key);
        _ops.Add(new Op { Kind = OpKind.Delete, Key = key });
    }

    /// <summary>
    /// Enlist a typed column-aware insert in this batch. Validation runs
    /// immediately. The row becomes visible after the owning database
    /// commits the write transaction.
    /// </summary>
    public void EnlistTypedInsert(string table, params KeyValuePair<string, object>[] columns)
    {
        if (_disposed) { throw new InvalidOperationException(); }
        // Validation throws before anything is queued, so an invalid insert leaves the batch as it
        // was.
        TypedInsert.Validate(table, columns);
        _ops.Add(new Op
        {
            Kind = OpKind.TypedInsert,
            Table = table,
            Columns = [.. columns],
        });
    }

    /// <summary>
    /// No validation is done here. The caller must pass checked columns, and the list is stored by
    /// reference, so later edits by the caller show up in the op.
    /// </summary>
    internal void EnlistValidatedTypedInsert(
        string table,
        List<KeyValuePair<string, object>> columns)
    {
        if (_disposed) { throw new InvalidOperationException(); }
        _ops.Add(new Op
        {
            Kind = OpKind.TypedInsert,
            Table = table,
            Columns = columns,
        });
    }

    internal void EnlistValidatedTypedUpsert(
        string table,
        string keyColumn,
        List<KeyValuePair<string, object>> columns)
    {
        if (_disposed) { throw new InvalidOperationException(); }
        _ops.Add(new Op
        {
            Kind = OpKind.TypedUpsert,
            Table = table,
            KeyColumn = keyColumn,
            Columns = columns,
        });
    }

    internal void EnlistValidatedTypedDelete(
        string table,
        string keyColumn,
        object keyValue)
    {
        if (_disposed) { throw new InvalidOperationException(); }
        _ops.Add(new Op
        {
            Kind = OpKind.TypedDelete,
            Table = table,
            KeyColumn = keyColumn,
            KeyValue = keyValue,
        });
    }

    internal void EnlistValidatedRowsUpsert(
        string table,
        string keyColumn,
        List<KeyValuePair<string, object>> columns,
        RowsPut rows)
    {
        if (_disposed) { throw new InvalidOperationException(); }
        _ops.Add(new Op
        {
            Kind = OpKind.RowsUpsert,
            Table = table,
            KeyColumn = keyColumn,
            KeyValue = rows.Key,
            Columns = columns,
            RowsPut = rows,
        });
    }

    internal void EnlistValidatedRowsDelete(
        string table,
        string keyColumn,
        RowsDelete rows)
    {
        if (_disposed) { throw new InvalidOperationException(); }
        _ops.Add(new Op
        {
            Kind = OpKind.RowsDelete,
            Table = table,
            KeyColumn = keyColumn,
            KeyValue = rows.Key,
            RowsDelete = rows,
        });
    }

    internal void EnlistValidatedStoredRowsUpsert(string table, string keyColumn,
        List<KeyValuePair<string, object>> columns, StoredRowsPut rows)
    {
        if (_disposed) { throw new InvalidOperationException(); }
        _ops.Add(new Op
        {
            Kind = OpKind.StoredRowsUpsert,
            Table = table,
            KeyColumn = keyColumn,
            KeyValue = rows.Key,
            Columns = columns,
            StoredPut = rows,
        });
    }

    public void Dispose()
    {
        // The ops are cleared before the flag is set. Calling this a second time is harmless
        // because it does not check _disposed.
        this._ops.Clear();
        this._disposed = true;
    }
}
