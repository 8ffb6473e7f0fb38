/*
 * Forwards every engine call to the native surface resolved through LevelDbAccess, so callers
 * inside the library use one static entry point whatever the platform. Two calls do more than
 * forward. Open and repair take a managed name, encode it into a NUL-terminated unmanaged buffer,
 * and free that buffer once the call returns. CheckError is the other half of each failing call:
 * the caller passes it the error pointer, and it reads the message, releases the pointer through
 * the platform's free and throws a LevelDb.Exception carrying that message.
 */
using System;
using System.Runtime.InteropServices;

namespace LevelDb;

// Every native call forwards to the platform's native surface.
static class Native
{
    /// <summary>
    /// These private IntPtr overloads are the raw forwarders. The internal string overloads below
    /// wrap them, and overload resolution on the name's type keeps the two apart.
    /// </summary>
    static IntPtr leveldb_open(IntPtr options, IntPtr name, out IntPtr errptr) =>
        LevelDbAccess.Native.leveldb_open(options, name, out errptr);

    static IntPtr leveldb_repair_db(IntPtr options, IntPtr name, out IntPtr errptr) =>
        LevelDbAccess.Native.leveldb_repair_db(options, name, out errptr);

    /// <summary>
    /// Allocates the name in unmanaged memory, calls the engine and frees the buffer in finally.
    /// The buffer therefore lives through the native call but not past the method, even when the
    /// call throws.
    /// </summary>
    internal static IntPtr leveldb_repair_db(IntPtr options, string name, out IntPtr errptr)
    {
        // UTF-8 plus a trailing NUL, same as leveldb_open.
        var utf8 = System.Text.Encoding.UTF8.GetBytes(name);
        // For "db/ä" UTF-8 gives 5 bytes, because ä takes two, so 6 bytes are allocated and the
        // NUL goes at offset 5.
        var nameptr = Marshal.AllocHGlobal(utf8.Length + 1);
        try
        {
            // Writing the NUL first is harmless, because Copy fills only offsets 0 to Length-1 and
            // the two writes never overlap.
            Marshal.WriteByte(nameptr, utf8.Length, 0);
            Marshal.Copy(utf8, 0, nameptr, utf8.Length);
            return leveldb_repair_db(options, nameptr, out errptr);
        }
        finally { Marshal.FreeHGlobal(nameptr); }
    }

    internal static IntPtr leveldb_open(IntPtr options, string name, out IntPtr errptr)
    {
        // The buffer is sized from the encoded byte count, not the string length. A name with
        // non-ASCII characters has more bytes than chars, and sizing by chars would cut it short.
        var utf8 = System.Text.Encoding.UTF8.GetBytes(name);
        var nameptr = Marshal.AllocHGlobal(utf8.Length + 1);
        try
        {
            // A trailing NUL: AllocHGlobal does not zero the block, so without this the
            // library reads into garbage past the name.
            Marshal.WriteByte(nameptr, utf8.Length, 0);
            Marshal.Copy(utf8, 0, nameptr, utf8.Length);
            // errptr is handed back unchecked; the caller runs CheckError on it before using the
            // returned handle.
            return leveldb_open(options, nameptr, out errptr);
        }
        finally { Marshal.FreeHGlobal(nameptr); }
    }

    internal static void leveldb_close(IntPtr db) => LevelDbAccess.Native.leveldb_close(db);

    /// <summary>
    /// The name passes straight through, and no unmanaged buffer is built here.
    /// </summary>
    internal static IntPtr leveldb_destroy_db(IntPtr options, string name, out IntPtr errptr) =>
        LevelDbAccess.Native.leveldb_destroy_db(options, name, out errptr);

    internal static void leveldb_put(IntPtr db, IntPtr options, byte[] key, IntPtr keylen, byte[] val, IntPtr vallen, out IntPtr errptr) =>
        LevelDbAccess.Native.leveldb_put(db, options, key, keylen, val, vallen, out errptr);

    internal static void leveldb_compact_range(IntPtr db, byte[] key, IntPtr keylen, byte[] key2, IntPtr key2len) =>
        LevelDbAccess.Native.leveldb_compact_range(db, key, keylen, key2, key2len);

    internal static void leveldb_delete(IntPtr db, IntPtr options, byte[] key, IntPtr keylen, out IntPtr errptr) =>
        LevelDbAccess.Native.leveldb_delete(db, options, key, keylen, out errptr);

    /// <summary>
    /// The returned value buffer is engine memory; the caller copies it out and then releases it
    /// with free.
    /// </summary>
    internal static IntPtr leveldb_get(IntPtr db, IntPtr options, byte[] key, IntPtr keylen, out IntPtr vallen, out IntPtr errptr) =>
        LevelDbAccess.Native.leveldb_get(db, options, key, keylen, out vallen, out errptr);

    /// <summary>
    /// Each iterator created here must reach leveldb_iter_destroy, since nothing in this class
    /// tracks it.
    /// </summary>
    internal static IntPtr leveldb_create_iterator(IntPtr db, IntPtr options) => LevelDbAccess.Native.leveldb_create_iterator(db, options);
    internal static void leveldb_iter_destroy(IntPtr iter) => LevelDbAccess.Native.leveldb_iter_destroy(iter);
    internal static byte leveldb_iter_valid(IntPtr iter) => LevelDbAccess.Native.leveldb_iter_valid(iter);

    internal static IntPtr leveldb_iter_key(IntPtr db, out IntPtr keylen) => LevelDbAccess.Native.leveldb_iter_key(db, out keylen);
    internal static IntPtr leveldb_iter_value(IntPtr db, out IntPtr valuelen) => LevelDbAccess.Native.leveldb_iter_value(db, out valuelen);

    internal static void leveldb_iter_seek_to_first(IntPtr iter) => LevelDbAccess.Native.leveldb_iter_seek_to_first(iter);
    internal static void leveldb_iter_seek(IntPtr iter, byte[] key, IntPtr keylen) => LevelDbAccess.Native.leveldb_iter_seek(iter, key, keylen);
    internal static void leveldb_iter_next(IntPtr iter) => LevelDbAccess.Native.leveldb_iter_next(iter);

    internal static void leveldb_iter_get_error(IntPtr iter, out IntPtr errptr) => LevelDbAccess.Native.leveldb_iter_get_error(iter, out errptr);

    internal static IntPtr leveldb_writeoptions_create() => LevelDbAccess.Native.leveldb_writeoptions_create();
    internal static void leveldb_writeoptions_destroy(IntPtr options) => LevelDbAccess.Native.leveldb_writeoptions_destroy(options);
    internal static void leveldb_writeoptions_set_sync(IntPtr options, byte sync) => LevelDbAccess.Native.leveldb_writeoptions_set_sync(options, sync);
    internal static IntPtr leveldb_readoptions_create() => LevelDbAccess.Native.leveldb_readoptions_create();
    internal static void leveldb_readoptions_set_fill_cache(IntPtr options, byte create) => LevelDbAccess.Native.leveldb_readoptions_set_fill_cache(options, create);
    internal static void leveldb_readoptions_destroy(IntPtr options) => LevelDbAccess.Native.leveldb_readoptions_destroy(options);
    internal static IntPtr leveldb_options_create() => LevelDbAccess.Native.leveldb_options_create();
    internal static void leveldb_options_destroy(IntPtr options) => LevelDbAccess.Native.leveldb_options_destroy(options);
    internal static void leveldb_options_set_create_if_missing(IntPtr options, byte create) => LevelDbAccess.Native.leveldb_options_set_create_if_missing(options, create);
    internal static void leveldb_options_set_compression(IntPtr options, int compress) => LevelDbAccess.Native.leveldb_options_set_compression(options, compress);
    internal static void leveldb_options_set_write_buffer_size(IntPtr options, IntPtr size) => LevelDbAccess.Native.leveldb_options_set_write_buffer_size(options, size);
    internal static void leveldb_options_set_max_open_files(IntPtr options, int count) => LevelDbAccess.Native.leveldb_options_set_max_open_files(options, count);
    internal static void leveldb_options_set_block_size(IntPtr options, IntPtr size) => LevelDbAccess.Native.leveldb_options_set_block_size(options, size);
    internal static void leveldb_options_set_paranoid_checks(IntPtr options, byte paranoid) => LevelDbAccess.Native.leveldb_options_set_paranoid_checks(options, paranoid);

    internal static void leveldb_options_set_block_restart_interval(IntPtr options, int interval) => LevelDbAccess.Native.leveldb_options_set_block_restart_interval(options, interval);
    internal static void leveldb_options_set_filter_policy(IntPtr options, IntPtr filterpolicy) => LevelDbAccess.Native.leveldb_options_set_filter_policy(options, filterpolicy);

    // Frees value buffers and error strings the engine hands back, the platform's way.
    internal static void free(IntPtr val) => LevelDbAccess.Free.Free(val);

    internal static IntPtr leveldb_writebatch_create() => LevelDbAccess.Native.leveldb_writebatch_create();
    internal static void leveldb_writebatch_destroy(IntPtr batch) => LevelDbAccess.Native.leveldb_writebatch_destroy(batch);
    internal static void leveldb_writebatch_put(IntPtr db, byte[] key, IntPtr keylen, byte[] val, IntPtr vallen) => LevelDbAccess.Native.leveldb_writebatch_put(db, key, keylen, val, vallen);
    internal static void leveldb_writebatch_delete(IntPtr db, byte[] key, IntPtr keylen) => LevelDbAccess.Native.leveldb_writebatch_delete(db, key, keylen);
    internal static void leveldb_write(IntPtr db, IntPtr options, IntPtr batch, out IntPtr errptr) => LevelDbAccess.Native.leveldb_write(db, options, batch, out errptr);
    internal static IntPtr leveldb_filterpolicy_create_bloom(int bitsperkey) => LevelDbAccess.Native.leveldb_filterpolicy_create_bloom(bitsperkey);

    /// <summary>
    /// A zero pointer means success, and nothing was allocated, so there is nothing to free.
    /// </summary>
    internal static void CheckError(IntPtr err)
    {
        if (err != IntPtr.Zero)
        {
            // The message is copied into a managed string before free. Once the pointer is
            // released its memory can no longer be read.
            var code = Marshal.PtrToStringAnsi(err);
            free(err);
            // Inside namespace LevelDb this resolves to LevelDb.Exception rather than
            // System.Exception. It is built without a database path, so its storage verdict rests
            // on the message alone: an IO error with an unlisted cause reaches CheckDirectory with
            // a null path and stands as Available.
            throw new Exception(code);
        }
    }
}
