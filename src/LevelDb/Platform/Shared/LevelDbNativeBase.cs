/*
 * Declares the native entry points of the leveldb C library and implements ILevelDbNative by
 * forwarding each interface member to the extern of the same name. The explicit interface
 * implementations hide the statics from the public surface, so callers work only through
 * ILevelDbNative. Most handles are opaque pointers: options, read options, write options, batches,
 * iterators and filter policies come from a create call and are released by the matching destroy
 * call. Error reporting follows the C API: an out errptr stays zero on success and on failure
 * points to a native string. Value buffers and error strings are native allocations that a caller
 * releases through an ILevelDbFree such as LibcLevelDbFreeBase.
 */
namespace LevelDb.Platform.Shared;
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Abstract base class for ILevelDbNative
/// </summary>
/// <seealso cref="LevelDb.ILevelDbNative" />
public abstract class LevelDbNativeBase: ILevelDbNative
{
    /// <summary>
    /// The runtime probes platform-specific forms of this base name, such as leveldb.dll,
    /// libleveldb.so or libleveldb.dylib, so one constant serves every platform.
    /// </summary>
    private const string Lib = "leveldb";

    /// <summary>
    /// The C API uses the C calling convention; declaring another convention would leave the stack
    /// unbalanced on 32-bit x86.
    /// </summary>
    private const CallingConvention CALLING_CONVENTION = CallingConvention.Cdecl; //Calling convention in DLLimports for leveldb
    // ---- LevelDB C API calls start ----
    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern IntPtr leveldb_open(IntPtr options, IntPtr name, out IntPtr errptr);

    /// <summary>
    /// The name arrives as a raw pointer, so the caller must marshal the path into a
    /// null-terminated native buffer and release it afterwards.
    /// </summary>
    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern IntPtr leveldb_repair_db(IntPtr options, IntPtr name, out IntPtr errptr);

    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_close(IntPtr db);

    /// <summary>
    /// Unlike open and repair, the path here is a managed string that the runtime marshals itself
    /// for the duration of the call.
    /// </summary>
    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern IntPtr leveldb_destroy_db(IntPtr options, string name, out IntPtr errptr);

    /// <summary>
    /// Lengths are passed as IntPtr to match the native size_t width. This lets the same
    /// declaration work on 32-bit and 64-bit processes.
    /// </summary>
    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_put(IntPtr db, IntPtr options, byte[] key, System.IntPtr keylen, byte[] val, System.IntPtr vallen, out IntPtr errptr);

    /// <summary>
    /// In the C API a null start or end key leaves that side of the range unbounded, so passing
    /// null for both compacts the whole keyspace.
    /// </summary>
    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_compact_range(IntPtr db, byte[] key, IntPtr keylen, byte[] key2, IntPtr key2len);

    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_delete(IntPtr db, IntPtr options, byte[] key, IntPtr keylen, out IntPtr errptr);

    /// <summary>
    /// The return value points to a native copy of the value, and vallen holds its byte count. The
    /// pointer is zero when the key is absent, so a caller must test it before copying and then
    /// free the buffer.
    /// </summary>
    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern IntPtr leveldb_get(IntPtr db, IntPtr options, byte[] key, System.IntPtr keylen, out IntPtr vallen, out IntPtr errptr);

    /// <summary>
    /// A new iterator is not positioned; leveldb_iter_valid reports false until a seek call places
    /// it on an entry.
    /// </summary>
    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern IntPtr leveldb_create_iterator(IntPtr db, IntPtr options);

    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_iter_destroy(IntPtr iter);

    /// <summary>
    /// Returns a C unsigned char, where any nonzero value means the iterator is positioned on an
    /// entry.
    /// </summary>
    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern byte leveldb_iter_valid(IntPtr iter);

    /// <summary>
    /// The handle passed here is an iterator. The returned key memory belongs to that iterator and
    /// stays valid only until it moves or is destroyed, so it must be copied and never freed.
    /// </summary>
    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern IntPtr leveldb_iter_key(IntPtr db, out IntPtr keylen);

    /// <summary>
    /// The same ownership rule as for keys applies: copy the value before the next move and do not
    /// free it.
    /// </summary>
    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern IntPtr leveldb_iter_value(IntPtr db, out IntPtr valuelen);

    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_iter_seek_to_first(IntPtr iter);

    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_iter_seek(IntPtr iter, byte[] key, IntPtr keylen);

    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_iter_next(IntPtr iter);

    /// <summary>
    /// The call is used after iteration ends to tell a clean end of data from a failure; errptr
    /// remains zero when no error occurred.
    /// </summary>
    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_iter_get_error(IntPtr iter, out IntPtr errptr);

    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern IntPtr leveldb_writeoptions_create();

    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_writeoptions_destroy(IntPtr options);

    /// <summary>
    /// The flag is a byte: 0 leaves the write buffered, and any nonzero value asks for a sync to
    /// disk before the write returns.
    /// </summary>
    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_writeoptions_set_sync(IntPtr options, byte sync);

    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern IntPtr leveldb_readoptions_create();

    /// <summary>
    /// A zero flag stops reads made with these options from populating the block cache, which suits
    /// bulk scans.
    /// </summary>
    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_readoptions_set_fill_cache(IntPtr options, byte create);

    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_readoptions_destroy(IntPtr options);

    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern IntPtr leveldb_options_create();

    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_options_destroy(IntPtr options);

    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_options_set_create_if_missing(IntPtr options, byte create);

    /// <summary>
    /// The C API defines 0 as no compression and 1 as Snappy compression.
    /// </summary>
    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_options_set_compression(IntPtr options, int compress);

    /// <summary>
    /// The size in bytes uses the native size_t width, like the block size below.
    /// </summary>
    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_options_set_write_buffer_size(IntPtr options, IntPtr size);

    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_options_set_max_open_files(IntPtr options, int count);

    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_options_set_block_size(IntPtr options, IntPtr size);

    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_options_set_paranoid_checks(IntPtr options, byte paranoid);

    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_options_set_block_restart_interval(IntPtr options, int interval);

    /// <summary>
    /// The options keep only the pointer, so the policy from leveldb_filterpolicy_create_bloom must
    /// outlive every database opened with these options.
    /// </summary>
    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_options_set_filter_policy(IntPtr options, IntPtr filterpolicy);

    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern IntPtr leveldb_writebatch_create();

    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_writebatch_destroy(IntPtr batch);

    /// <summary>
    /// The first argument is a batch handle. The put is only recorded in the batch, and nothing
    /// reaches the database until leveldb_write applies it.
    /// </summary>
    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_writebatch_put(IntPtr db, byte[] key, IntPtr keylen, byte[] val, IntPtr vallen);

    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_writebatch_delete(IntPtr db, byte[] key, IntPtr keylen);

    /// <summary>
    /// Applies every recorded put and delete of the batch as one atomic write, reporting failure
    /// through errptr. The batch remains the caller's to destroy.
    /// </summary>
    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern void leveldb_write(IntPtr db, IntPtr options, IntPtr batch, out IntPtr errptr);

    /// <summary>
    /// The argument is the number of filter bits per key; for example, 10 bits per key gives a
    /// false-positive rate of roughly one percent.
    /// </summary>
    [DllImport(Lib, CallingConvention = CALLING_CONVENTION)]
    internal static extern IntPtr leveldb_filterpolicy_create_bloom(int bitsperkey);
    // ---- LevelDB C API calls end ----

    nint ILevelDbNative.leveldb_open(nint options, nint name, out nint errptr) => 
        leveldb_open(options, name, out errptr);

    /// <summary>
    /// Each explicit implementation passes its arguments through unchanged; nint and IntPtr are the
    /// same type, so no conversion happens.
    /// </summary>
    nint ILevelDbNative.leveldb_repair_db(nint options, nint name, out nint errptr)=>
        leveldb_repair_db(options, name, out errptr);

    void ILevelDbNative.leveldb_close(nint db) => 
        leveldb_close(db);

    /// <summary>
    /// The interface also takes the path as a string here, in contrast to the pointer-based open
    /// and repair members.
    /// </summary>
    nint ILevelDbNative.leveldb_destroy_db(nint options, string name, out nint errptr) => 
        leveldb_destroy_db(options, name, out errptr);

    void ILevelDbNative.leveldb_put(nint db, nint options, byte[] key, nint keylen, byte[] val, nint vallen, out nint errptr) => 
        leveldb_put(db, options, key, keylen, val, vallen, out errptr);

    void ILevelDbNative.leveldb_compact_range(nint db, byte[] key, nint keylen, byte[] key2, nint key2len) => 
        leveldb_compact_range(db, key, keylen, key2, key2len);

    void ILevelDbNative.leveldb_delete(nint db, nint options, byte[] key, nint keylen, out nint errptr) => 
        leveldb_delete(db, options, key, keylen, out errptr);

    /// <summary>
    /// Both out values are filled by the native call, and the returned pointer keeps the
    /// zero-for-missing meaning of the extern.
    /// </summary>
    nint ILevelDbNative.leveldb_get(nint db, nint options, byte[] key, nint keylen, out nint vallen, out nint errptr) => 
        leveldb_get(db, options, key, keylen, out vallen, out errptr);

    nint ILevelDbNative.leveldb_create_iterator(nint db, nint options) =>
        leveldb_create_iterator(db, options);

    void ILevelDbNative.leveldb_iter_destroy(nint iter) =>
        leveldb_iter_destroy(iter);

    byte ILevelDbNative.leveldb_iter_valid(nint iter) =>
        leveldb_iter_valid(iter);

    nint ILevelDbNative.leveldb_iter_key(nint db, out nint keylen) =>
        leveldb_iter_key(db, out keylen);

    nint ILevelDbNative.leveldb_iter_value(nint db, out nint valuelen) =>
        leveldb_iter_value(db, out valuelen);

    void ILevelDbNative.leveldb_iter_seek_to_first(nint iter) =>
        leveldb_iter_seek_to_first(iter);

    void ILevelDbNative.leveldb_iter_seek(nint iter, byte[] key, nint keylen) =>
        leveldb_iter_seek(iter, key, keylen);

    void ILevelDbNative.leveldb_iter_next(nint iter) => 
        leveldb_iter_next(iter);

    void ILevelDbNative.leveldb_iter_get_error(nint iter, out nint errptr) =>
        leveldb_iter_get_error(iter, out errptr);

    nint ILevelDbNative.leveldb_writeoptions_create() =>
        leveldb_writeoptions_create();

    void ILevelDbNative.leveldb_writeoptions_destroy(nint options) =>
        leveldb_writeoptions_destroy(options);

    void ILevelDbNative.leveldb_writeoptions_set_sync(nint options, byte sync) =>
        leveldb_writeoptions_set_sync(options, sync);

    nint ILevelDbNative.leveldb_readoptions_create() =>
        leveldb_readoptions_create();

    void ILevelDbNative.leveldb_readoptions_set_fill_cache(nint options, byte create) =>
        leveldb_readoptions_set_fill_cache(options, create);

    void ILevelDbNative.leveldb_readoptions_destroy(nint options) =>
        leveldb_readoptions_destroy(options);

    nint ILevelDbNative.leveldb_options_create() =>
        leveldb_options_create();

    void ILevelDbNative.leveldb_options_destroy(nint options) =>
        leveldb_options_destroy(options);

    void ILevelDbNative.leveldb_options_set_create_if_missing(nint options, byte create) =>
        leveldb_options_set_create_if_missing(options, create);

    void ILevelDbNative.leveldb_options_set_compression(nint options, int compress) =>
        leveldb_options_set_compression(options, compress);

    void ILevelDbNative.leveldb_options_set_write_buffer_size(nint options, nint size) =>
        leveldb_options_set_write_buffer_size(options, size);

    void ILevelDbNative.leveldb_options_set_max_open_files(nint options, int count) =>
        leveldb_options_set_max_open_files(options, count);

    void ILevelDbNative.leveldb_options_set_block_size(nint options, nint size) =>
        leveldb_options_set_block_size(options, size);

    void ILevelDbNative.leveldb_options_set_paranoid_checks(nint options, byte paranoid) =>
        leveldb_options_set_paranoid_checks(options, paranoid);

    void ILevelDbNative.leveldb_options_set_block_restart_interval(nint options, int interval) =>
        leveldb_options_set_block_restart_interval(options, interval);

    void ILevelDbNative.leveldb_options_set_filter_policy(nint options, nint filterpolicy) =>
        leveldb_options_set_filter_policy(options, filterpolicy);

    nint ILevelDbNative.leveldb_writebatch_create() =>
        leveldb_writebatch_create();

    void ILevelDbNative.leveldb_writebatch_destroy(nint batch) =>
        leveldb_writebatch_destroy(batch);

    void ILevelDbNative.leveldb_writebatch_put(nint db, byte[] key, nint keylen, byte[] val, nint vallen) =>
        leveldb_writebatch_put(db, key, keylen, val, vallen);

    void ILevelDbNative.leveldb_writebatch_delete(nint db, byte[] key, nint keylen) =>
        leveldb_writebatch_delete(db, key, keylen);

    /// <summary>
    /// Errors surface only through errptr, so a caller has to inspect it after every write and free
    /// any message it points to.
    /// </summary>
    void ILevelDbNative.leveldb_write(nint db, nint options, nint batch, out nint errptr) =>
        leveldb_write(db, options, batch, out errptr);

    /// <summary>
    /// The returned policy pointer is a native object handed to leveldb_options_set_filter_policy.
    /// </summary>
    nint ILevelDbNative.leveldb_filterpolicy_create_bloom(int bitsperkey) =>
        leveldb_filterpolicy_create_bloom(bitsperkey);
}
