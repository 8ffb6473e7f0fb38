using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Base;
using KeySpaceUtils = Sqlite.Kv.KeySpaceUtils;

namespace LevelDb
{
    /// <summary>
    /// A LevelDB directory opened through the platform's native surface. It is created when
    /// missing. Values handed out are buffers the caller owns one reference of and must release.
    /// </summary>
    public class Database : IDisposable, IEnumerable<KeyValuePair<byte[], ByteBuffer>>
    {
        /// <summary>
        /// Raised with the fault before it is thrown, so an owner can decide to rebuild.
        /// </summary>
        public event Action<Database, System.Exception> Error;

        /// <summary>
        /// Raised like Error, for every database of the process.
        /// </summary>
        public static event Action<Database, System.Exception> GlobalError;

        public Database(string path)
        {
            _path = path;
            _options = Native.leveldb_options_create();
            Native.leveldb_options_set_create_if_missing(_options, 1);
            // 0 is no compression and 1 is Snappy in the C API.
            Native.leveldb_options_set_compression(_options, LevelDbAccess.Compression.DisablesCompression ? 0 : 1);
            _readoptions = Native.leveldb_readoptions_create();
            _writeoptions = Native.leveldb_writeoptions_create();
            _db = Native.leveldb_open(_options, path, out var err);
            if (err != IntPtr.Zero)
            {
                var e = _Fault(err);
                Dispose();
                throw e;
            }
        }

        public string Path => _path;

        public KeySpace GetKeySpace(byte ks) => new KeySpace(this, ks);

        /// <summary>
        /// Compacts the whole key range.
        /// </summary>
        public void Compact()
        {
            _Check();
            Native.leveldb_compact_range(_db, null, IntPtr.Zero, null, IntPtr.Zero);
        }

        /// <summary>
        /// Closes the native handle so the files on disk can be copied; EndTemporaryClose opens
        /// them again with the same options. Calls in between throw ObjectDisposedException.
        /// </summary>
        public void BeginTemporaryClose()
        {
            _Check();
            Native.leveldb_close(_db);
            _db = IntPtr.Zero;
        }

        public void EndTemporaryClose()
        {
            if (_db != IntPtr.Zero)
                return;
            _db = Native.leveldb_open(_options, _path, out var err);
            _Throw(err);
        }

        public void Put(byte[] key, ByteBuffer val)
        {
            _Check();
            Native.leveldb_put(_db, _writeoptions, key, (IntPtr)key.Length, val.Data, (IntPtr)val.Length, out var err);
            _Throw(err);
        }

        public void Put(byte[] key, byte[] val) => Put(key, ByteBuffer.Get(val));

        /// <summary>
        /// Stores the text as UTF-8; TryGetValue with a string out reads it back.
        /// </summary>
        public void Put(byte[] key, string val) => Put(key, System.Text.Encoding.UTF8.GetBytes(val));

        public void Delete(byte[] key)
        {
            _Check();
            Native.leveldb_delete(_db, _writeoptions, key, (IntPtr)key.Length, out var err);
            _Throw(err);
        }

        public bool TryGetValue(byte[] key, out ByteBuffer val)
        {
            _Check();
            var ptr = Native.leveldb_get(_db, _readoptions, key, (IntPtr)key.Length, out var len, out var err);
            _Throw(err);
            val = null;
            if (ptr == IntPtr.Zero)
                return false;
            try { val = _Copy(ptr, len); }
            finally { Native.free(ptr); }
            return true;
        }

        public bool TryGetValue(byte[] key, out byte[] val)
        {
            if (TryGetValue(key, out ByteBuffer buffer)) { val = buffer.ToArray(); buffer.Release(); return true; }
            val = null; return false;
        }

        public bool TryGetValue(byte[] key, out string val)
        {
            if (TryGetValue(key, out byte[] bytes)) { val = System.Text.Encoding.UTF8.GetString(bytes); return true; }
            val = null; return false;
        }

        public bool Contains(byte[] key)
        {
            if (!TryGetValue(key, out ByteBuffer buffer))
                return false;
            buffer.Release();
            return true;
        }

        public void Write(WriteBatch batch)
        {
            _Check();
            Native.leveldb_write(_db, _writeoptions, batch.Handle, out var err);
            _Throw(err);
        }

        public IEnumerable<byte[]> KeysPrefixedWith(byte[] prefix, int stripOffset = 0)
        {
            foreach (var kv in LoadPrefixedBy(prefix, stripOffset))
            {
                kv.Value.Release();
                yield return kv.Key;
            }
        }

        public IEnumerable<KeyValuePair<byte[], ByteBuffer>> LoadPrefixedBy(byte[] prefix, int stripOffset = 0)
        {
            if (stripOffset > prefix.Length)
                throw new ArgumentException("stripOffset must be <= prefix length");
            return _Scan(prefix, prefix.Length == 0 ? null : Sqlite.Kv.Database.Increment(prefix), stripOffset);
        }

        /// <summary>
        /// With a stripOffset the scan stops after the keys sharing the first stripOffset bytes of
        /// from; without one it runs to the end.
        /// </summary>
        public IEnumerable<KeyValuePair<byte[], ByteBuffer>> LoadFrom(byte[] from, int stripOffset = 0)
        {
            if (stripOffset > from.Length)
                throw new ArgumentException("stripOffset must be <= from length");
            return _Scan(from, stripOffset > 0 ? Sqlite.Kv.Database.Increment(from[..stripOffset]) : null, stripOffset);
        }

        /// <summary>
        /// Every key from start up to and including the keys that begin with end.
        /// </summary>
        public IEnumerable<KeyValuePair<byte[], ByteBuffer>> LoadInRange(byte[] start, byte[] end, int stripOffset = 0)
        {
            if (stripOffset > start.Length || stripOffset > end.Length)
                throw new ArgumentException("stripOffset too large");
            return _Scan(start, Sqlite.Kv.Database.Increment(end), stripOffset);
        }

        public IEnumerable<byte[]> KeysInRange(byte[] start, byte[] end, int stripOffset = 0)
        {
            foreach (var kv in LoadInRange(start, end, stripOffset))
            {
                kv.Value.Release();
                yield return kv.Key;
            }
        }

        public IEnumerator<KeyValuePair<byte[], ByteBuffer>> GetEnumerator()
            => _Scan(Array.Empty<byte>(), null, 0).GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Walks [from, to) in bytewise order; a null to runs to the end. The iterator is destroyed
        /// when the walk ends or the enumerator is disposed.
        /// </summary>
        IEnumerable<KeyValuePair<byte[], ByteBuffer>> _Scan(byte[] from, byte[] to, int stripOffset)
        {
            _Check();
            var iter = Native.leveldb_create_iterator(_db, _readoptions);
            try
            {
                if (from.Length == 0)
                    Native.leveldb_iter_seek_to_first(iter);
                else
                    Native.leveldb_iter_seek(iter, from, (IntPtr)from.Length);
                while (Native.leveldb_iter_valid(iter) != 0)
                {
                    var kptr = Native.leveldb_iter_key(iter, out var klen);
                    var key = new byte[(int)klen];
                    Marshal.Copy(kptr, key, 0, key.Length);
                    if (to != null && key.AsSpan().SequenceCompareTo(to) >= 0)
                        break;
                    var vptr = Native.leveldb_iter_value(iter, out var vlen);
                    var val = _Copy(vptr, vlen);
                    yield return new KeyValuePair<byte[], ByteBuffer>(stripOffset == 0 ? key : key[stripOffset..], val);
                    Native.leveldb_iter_next(iter);
                }
                Native.leveldb_iter_get_error(iter, out var err);
                _Throw(err);
            }
            finally
            {
                Native.leveldb_iter_destroy(iter);
            }
        }

        static ByteBuffer _Copy(IntPtr ptr, IntPtr len)
        {
            var b = ByteBuffer.Get((int)len);
            Marshal.Copy(ptr, b.Data, 0, (int)len);
            return b;
        }

        void _Check()
        {
            if (_db == IntPtr.Zero)
                throw new ObjectDisposedException("LevelDb.Database " + _path);
        }

        Exception _Fault(IntPtr err)
        {
            var message = Marshal.PtrToStringAnsi(err);
            Native.free(err);
            return new Exception(message, _path);
        }

        void _Throw(IntPtr err)
        {
            if (err == IntPtr.Zero)
                return;
            var e = _Fault(err);
            Error?.Invoke(this, e);
            GlobalError?.Invoke(this, e);
            throw e;
        }

        public void Dispose()
        {
            if (_db != IntPtr.Zero)
                Native.leveldb_close(_db);
            _db = IntPtr.Zero;
            if (_options != IntPtr.Zero)
                Native.leveldb_options_destroy(_options);
            if (_readoptions != IntPtr.Zero)
                Native.leveldb_readoptions_destroy(_readoptions);
            if (_writeoptions != IntPtr.Zero)
                Native.leveldb_writeoptions_destroy(_writeoptions);
            _options = _readoptions = _writeoptions = IntPtr.Zero;
        }

        readonly string _path;
        IntPtr _db;
        IntPtr _options;
        IntPtr _readoptions;
        IntPtr _writeoptions;
    }

    /// <summary>
    /// Puts and deletes applied together by <see cref="Database.Write"/>. With a prefix every key
    /// gets that byte in front; a key space only accepts a batch with its own prefix.
    /// </summary>
    public class WriteBatch : IDisposable
    {
        public WriteBatch(byte? prefix = null)
        {
            _prefix = prefix;
            Handle = Native.leveldb_writebatch_create();
        }

        internal readonly byte? _prefix;
        internal IntPtr Handle { get; private set; }

        /// <summary>
        /// The bytes are copied into the batch, so the caller keeps its reference to val.
        /// </summary>
        public void Put(byte[] key, ByteBuffer val)
        {
            key = KeySpaceUtils.PrefixKey(_prefix, key);
            Native.leveldb_writebatch_put(Handle, key, (IntPtr)key.Length, val.Data, (IntPtr)val.Length);
        }

        public void Put(byte[] key, byte[] val) => Put(key, ByteBuffer.Get(val));

        public void Delete(byte[] key)
        {
            key = KeySpaceUtils.PrefixKey(_prefix, key);
            Native.leveldb_writebatch_delete(Handle, key, (IntPtr)key.Length);
        }

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
                Native.leveldb_writebatch_destroy(Handle);
            Handle = IntPtr.Zero;
        }
    }
}
