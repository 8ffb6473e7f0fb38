/*
 * P/Invoke bindings to a native full-text index library, plus helpers that move strings into
 * unmanaged memory for those calls. Index, writer and cursor objects cross the boundary as opaque
 * IntPtr handles. Writes go through a batch writer: begin it from an index handle, add documents
 * or queue deletes, then either commit it with its index handle or abandon it. Spelling terms can
 * be read in one call or through a begin/next/free cursor. String arguments built with
 * StringToUtf8Ptr or MarshalStringArray live in HGlobal memory and must be released with
 * Marshal.FreeHGlobal or FreeStringArray.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Zalsabex.Search.Tantivy;

/// <summary>Raw LibraryImport bindings to the native search engine library.</summary>
internal static partial class TantivyNative
{
    /// <summary>
    /// Every import below resolves against this single native library name.
    /// </summary>
    private const string LibName = "zalsabex_search_tantivy";

    #region Index lifecycle

    [LibraryImport(LibName)]
    [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
    internal static partial void tantivy_close_index(IntPtr handle);

    #endregion

    #region Batch writes

    /// <summary>
    /// Returns a writer handle that the add, delete, commit and abandon calls take instead of the
    /// index handle.
    /// </summary>
    [LibraryImport(LibName)]
    [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
    internal static partial IntPtr tantivy_begin_batch(IntPtr handle);

    /// <summary>
    /// The id and JSON are passed as pointer plus byte length, so they need no null terminator, but
    /// the caller must keep both buffers pinned for the call.
    /// </summary>
    [LibraryImport(LibName)]
    [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
    internal static unsafe partial int tantivy_add_document_bytes(
        IntPtr writer,
        byte* idBytes, UIntPtr idLen,
        byte* jsonBytes, UIntPtr jsonLen);

    // Takes the committing (writer, index) pair.
    [LibraryImport(LibName)]
    [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
    internal static partial int tantivy_commit_batch(IntPtr writer, IntPtr indexHandle);

    /// <summary>
    /// The alternative to tantivy_commit_batch for ending a batch without committing it.
    /// </summary>
    [LibraryImport(LibName)]
    [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
    internal static partial void tantivy_abandon_batch(IntPtr writer);

    #endregion

    #region Spelling enumeration

    /// <summary>Returns a cursor over the index's spelling terms. Free with
    /// <see cref="tantivy_spelling_free"/>.</summary>
    [LibraryImport(LibName)]
    [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
    internal static partial IntPtr tantivy_spelling_begin(IntPtr handle);

    /// <summary>Drains up to max terms from the cursor as JSON.</summary>
    [LibraryImport(LibName)]
    [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
    internal static unsafe partial int tantivy_spelling_next(
        IntPtr cursor, int max, out IntPtr json);

    [LibraryImport(LibName)]
    [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
    internal static partial void tantivy_spelling_free(IntPtr cursor);

    #endregion

    #region String memory management

    /// <summary>
    /// Frees strings allocated on the native side; memory from StringToUtf8Ptr uses
    /// Marshal.FreeHGlobal instead.
    /// </summary>
    [LibraryImport(LibName)]
    [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
    internal static partial void tantivy_free_string(IntPtr ptr);

    #endregion

    #region Counting & ops

    [LibraryImport(LibName)]
    [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
    internal static partial int tantivy_get_doc_count(IntPtr handle);

    /// <summary>Compacts an index's segments, using
    /// <paramref name="minDeadRatio"/> as the deleted-document threshold.</summary>
    [LibraryImport(LibName)]
    [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
    internal static partial int tantivy_compact(IntPtr handle, double minDeadRatio);

    /// <summary>Opens an index by explicit path.</summary>
    [LibraryImport(LibName)]
    [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
    internal static unsafe partial IntPtr tantivy_create_index_v2(
        IntPtr* fieldNames, int fieldCount,
        IntPtr* featureNames, int featureCount,
        byte* indexPath, byte useMmap);

    #endregion
}

internal static partial class TantivyNative
{
    #region Counting & ops

    /// <summary>
    /// Returns its JSON through an out pointer rather than a cursor.
    /// </summary>
    [LibraryImport(LibName)]
    [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
    internal static partial int tantivy_enumerate_spelling_data(IntPtr handle, out IntPtr json);

        #endregion

    #region Free-text search

    /// <summary>JSON search request → JSON results.</summary>
    [LibraryImport(LibName)]
    [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
    internal static unsafe partial int tantivy_search_v2(IntPtr handle, byte* requestJson, IntPtr* resultsJson);

#endregion

#region Text analysis

        /// <summary>
        /// The text has no length argument, so it must be null-terminated UTF-8 such as
        /// StringToUtf8Ptr produces.
        /// </summary>
        [LibraryImport(LibName)]
        [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
        internal static unsafe partial int tantivy_analyze_text(IntPtr handle, byte* text, IntPtr* resultsJson);

#endregion

#region Writer idempotence & segment observability

    /// <summary>
    /// Unlike tantivy_add_document_bytes, the id here has no length and is read as a
    /// null-terminated string.
    /// </summary>
    [LibraryImport(LibName)]
    [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
    internal static unsafe partial int tantivy_queue_delete(IntPtr writer, byte* id);

    /// <summary>Reports an open index's searchable-segment posture.</summary>
    [LibraryImport(LibName)]
    [UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
    internal static partial int tantivy_segment_stats(
        IntPtr      handle,
        out ulong   numSegments,
        out ulong   maxDoc,
        out ulong   numDocs);

    #endregion
}

#region Marshalling helpers

/// <summary>
/// Holds the counts tantivy_segment_stats reports, stored as signed longs.
/// </summary>
public readonly record struct SegmentStats(long Segments, long MaxDoc, long NumDocs)
{
    /// <summary>
    /// MaxDoc still counts deleted documents, so the difference is the number deleted: MaxDoc 1000
    /// and NumDocs 750 give 250.
    /// </summary>
    public long Deleted => MaxDoc - NumDocs;
    /// <summary>
    /// With the numbers above, 250 / 1000 gives 0.25; an empty index returns 0.0 instead of
    /// dividing 0 by 0 into NaN.
    /// </summary>
    public double DeadRatio => MaxDoc == 0 ? 0.0 : (double)Deleted / MaxDoc;
}

internal static partial class TantivyNative
{
    /// <summary>Marshals a C# string to a null-terminated UTF-8
    /// <see cref="IntPtr"/> in unmanaged memory. Free with
    /// <see cref="Marshal.FreeHGlobal"/>.</summary>
    internal static IntPtr StringToUtf8Ptr(string s)
    {
        var bytes = Encoding.UTF8.GetBytes(s);
        // Allocates one byte more than the UTF-8 length to hold the terminator, so "héllo" (6
        // bytes) gets 7.
        var ptr   = Marshal.AllocHGlobal(bytes.Length + 1);
        Marshal.Copy(bytes, 0, ptr, bytes.Length);
        // Writes the zero terminator just after the copied bytes, at offset bytes.Length.
        Marshal.WriteByte(ptr, bytes.Length, 0);
        return ptr;
    }

    /// <summary>Marshals a <see langword="string[]"/> by calling
    /// <see cref="StringToUtf8Ptr"/> for each element.</summary>
    internal static IntPtr[] MarshalStringArray(string[] strings)
    {
        // Each element gets its own HGlobal allocation, and the array keeps the only pointers to
        // them until FreeStringArray runs.
        var results = new IntPtr[strings.Length];
        for (int i = 0; i < strings.Length; i++)
        {
            results[i] = StringToUtf8Ptr(strings[i]);
        }
        return results;
    }

    /// <summary>Frees an <see cref="IntPtr"/> array produced by
    /// <see cref="MarshalStringArray"/>.</summary>
    internal static void FreeStringArray(IntPtr[] ptrs)
    {
        for (int i = 0; i < ptrs.Length; i++)
        {
            // Zero entries are skipped, so an array that was already freed can be passed again.
            if (ptrs[i] != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(ptrs[i]);
                // Clearing the slot stops a second FreeStringArray call from freeing the same
                // pointer twice.
                ptrs[i] = IntPtr.Zero;
            }
        }
    }
}

#endregion
