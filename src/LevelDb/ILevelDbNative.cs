/*
 * Declares the engine's C-level surface that a platform binding implements, so the rest of the
 * library reaches LevelDB through whichever implementation the container resolves. Handles for the
 * database, options, iterators, batches and filter policies are opaque IntPtr values, each created
 * and destroyed by a matching pair of calls. Lengths cross as IntPtr to match a native size, and
 * flags cross as a byte. A call that can fail sets errptr, non-zero on failure, and
 * Native.CheckError turns that into an exception and frees it.
 */
using System;

namespace LevelDb;

/// <summary>
/// The engine's native surface, as the platform provides it. Calls that can fail hand back the
/// error pointer and leave it to the caller.
/// </summary>
public interface ILevelDbNative
{
    /// <summary>
    /// The name is a NUL-terminated UTF-8 buffer that the caller owns for the length of the call;
    /// Native.leveldb_open builds it.
    /// </summary>
    IntPtr leveldb_open(IntPtr options, IntPtr name, out IntPtr errptr);

    IntPtr leveldb_repair_db(IntPtr options, IntPtr name, out IntPtr errptr);

    void leveldb_close(IntPtr db);
    /// <summary>
    /// Unlike open and repair, the name crosses as a managed string, so its encoding is whatever
    /// the implementing binding declares.
    /// </summary>
    IntPtr leveldb_destroy_db(IntPtr options, string name, out IntPtr errptr);

    void leveldb_put(IntPtr db, IntPtr options, byte[] key, IntPtr keylen,
        byte[] val, IntPtr vallen, out IntPtr errptr);

    void leveldb_compact_range(IntPtr db, byte[] key, IntPtr keylen,
        byte[] key2, IntPtr key2len);

    void leveldb_delete(IntPtr db, IntPtr options, byte[] key, IntPtr keylen, out IntPtr errptr);

    /// <summary>
    /// Returns an engine-allocated buffer of vallen bytes, or zero when the key is absent; the
    /// caller releases a non-zero buffer through ILevelDbFree.
    /// </summary>
    IntPtr leveldb_get(IntPtr db, IntPtr options, byte[] key, IntPtr keylen, out IntPtr vallen, out IntPtr errptr);

    IntPtr leveldb_create_iterator(IntPtr db, IntPtr options);
    void leveldb_iter_destroy(IntPtr iter);
    byte leveldb_iter_valid(IntPtr iter);

    IntPtr leveldb_iter_key(IntPtr db, out IntPtr keylen);
    IntPtr leveldb_iter_value(IntPtr db, out IntPtr valuelen);

    void leveldb_iter_seek_to_first(IntPtr iter);
    void leveldb_iter_seek(IntPtr iter, byte[] key, IntPtr keylen);
    void leveldb_iter_next(IntPtr iter);
    void leveldb_iter_get_error(IntPtr iter, out IntPtr errptr);

    IntPtr leveldb_writeoptions_create();
    void leveldb_writeoptions_destroy(IntPtr options);
    void leveldb_writeoptions_set_sync(IntPtr options, byte sync);

    IntPtr leveldb_readoptions_create();
    void leveldb_readoptions_set_fill_cache(IntPtr options, byte create);
    void leveldb_readoptions_destroy(IntPtr options);

    IntPtr leveldb_options_create();
    void leveldb_options_destroy(IntPtr options);
    void leveldb_options_set_create_if_missing(IntPtr options, byte create);
    void leveldb_options_set_compression(IntPtr options, int compress);
    void leveldb_options_set_write_buffer_size(IntPtr options, IntPtr size);
    void leveldb_options_set_max_open_files(IntPtr options, int count);
    void leveldb_options_set_block_size(IntPtr options, IntPtr size);
    void leveldb_options_set_paranoid_checks(IntPtr options, byte paranoid);

    void leveldb_options_set_block_restart_interval(IntPtr options, int interval);
    void leveldb_options_set_filter_policy(IntPtr options, IntPtr filterpolicy);

    IntPtr leveldb_writebatch_create();
    void leveldb_writebatch_destroy(IntPtr batch);
    void leveldb_writebatch_put(IntPtr db, byte[] key, IntPtr keylen, byte[] val, IntPtr vallen);
    void leveldb_writebatch_delete(IntPtr db, byte[] key, IntPtr keylen);
    void leveldb_write(IntPtr db, IntPtr options, IntPtr batch, out IntPtr errptr);

    IntPtr leveldb_filterpolicy_create_bloom(int bitsperkey);
}
