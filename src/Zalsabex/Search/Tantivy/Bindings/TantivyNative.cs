/*
 * Declares compile-time generated P/Invoke bindings into one native library, all using the cdecl
 * convention, plus helpers that move UTF-8 strings across that boundary. An index is an nint
 * handle returned by tantivy_create_index_v2 and passed back to the other index calls. Strings
 * sent to native code are allocated here on the unmanaged heap and freed with FreeStringArray or
 * Marshal.FreeHGlobal. Strings coming back are copied by TakeUtf8 and then released through
 * tantivy_free_string.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;

namespace Zalsabex.Search.Tantivy.Bindings;

internal static partial class TantivyNative
{
	/// <summary>
	/// The runtime's native library probing resolves this name, and LibraryImport generates the
	/// marshalling stubs, which is why the class must stay partial.
	/// </summary>
	private const string LibName = "zalsabex_search_tantivy";

	[LibraryImport(LibName)]
	[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
	internal static unsafe partial nint tantivy_create_index_v2(
		[MarshalUsing(CountElementName = nameof(fieldCount))]
		nint[]? fieldNames,
		int fieldCount,
		[MarshalUsing(CountElementName = nameof(featureCount))]
		nint[]? featureNames,
		int featureCount,
		byte* indexPath,
		[MarshalAs(UnmanagedType.U1)]
		bool useMmap);

	/// <summary>
	/// The id and the JSON document are each passed as a pointer plus a byte length, and the int
	/// result is marshalled as a 32-bit value.
	/// </summary>
	[LibraryImport(LibName)]
	[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
	[return: MarshalAs(UnmanagedType.I4)]
	internal static unsafe partial int tantivy_add_document_bytes(
		TantivyWriterHandle writer,
		byte* idBytes,
		nuint idLen,
		byte* jsonBytes,
		nuint jsonLen);

	[LibraryImport(LibName)]
	[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
	internal static partial void tantivy_close_index(nint handle);

	[LibraryImport(LibName)]
	[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
	internal static partial nint tantivy_begin_batch(nint handle);

	[LibraryImport(LibName)]
	[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
	internal static partial nint tantivy_last_begin_batch_error();

	[LibraryImport(LibName)]
	[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
	internal static partial int tantivy_commit_batch(nint writer, nint indexHandle);

	[LibraryImport(LibName)]
	[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
	internal static partial void tantivy_abandon_batch(nint writer);

	[LibraryImport(LibName)]
	[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
	[return: MarshalAs(UnmanagedType.I4)]
	internal static partial int tantivy_enumerate_spelling_data(
		nint handle,
		out nint json);

	[LibraryImport(LibName)]
	[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
	internal static partial SpellingCursorHandle tantivy_spelling_begin(
		nint handle);

	[LibraryImport(LibName)]
	[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
	[return: MarshalAs(UnmanagedType.I4)]
	internal static partial int tantivy_spelling_next(
		SpellingCursorHandle cursor,
		int max,
		out nint json);

	[LibraryImport(LibName)]
	[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
	internal static partial void tantivy_spelling_free(nint cursor);

	[LibraryImport(LibName)]
	[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
	[return: MarshalAs(UnmanagedType.I4)]
	internal static unsafe partial int tantivy_queue_delete(
		TantivyWriterHandle writer,
		byte* id);

	[LibraryImport(LibName)]
	[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
	[return: MarshalAs(UnmanagedType.I4)]
	internal static unsafe partial int tantivy_search_v2(
		nint handle,
		byte* requestJson,
		out nint resultsJson);

	[LibraryImport(LibName)]
	[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
	[return: MarshalAs(UnmanagedType.I4)]
	internal static unsafe partial int tantivy_analyze_text(
		nint handle,
		byte* text,
		out nint resultsJson);

	/// <summary>
	/// Releases strings allocated by the native library. TakeUtf8 calls it after copying, so a
	/// pointer already given to TakeUtf8 must not be freed again.
	/// </summary>
	[LibraryImport(LibName)]
	[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
	internal static partial void tantivy_free_string(nint ptr);

	[LibraryImport(LibName)]
	[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
	internal static partial int tantivy_get_doc_count(nint handle);

	[LibraryImport(LibName)]
	[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
	internal static partial int tantivy_compact(nint handle, double minDeadRatio);

	[LibraryImport(LibName)]
	[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
	[return: MarshalAs(UnmanagedType.I4)]
	internal static partial int tantivy_segment_stats(
		nint handle,
		out ulong numSegments,
		out ulong maxDoc,
		out ulong numDocs);

	/// <summary>
	/// Returns null for a zero pointer without calling tantivy_free_string. Otherwise it copies up
	/// to the first zero byte into a managed string and frees the native buffer in finally, so the
	/// buffer is released even if the copy throws; each pointer may be taken only once.
	/// </summary>
	internal static string? TakeUtf8(nint ptr)
	{
		if (ptr == nint.Zero)
		{
			return null;
		}
		try
		{
			return Marshal.PtrToStringUTF8(ptr);
		}
		finally
		{
			tantivy_free_string(ptr);
		}
	}

	/// <summary>
	/// Allocates one extra byte for the terminating zero: for "é", GetBytes yields 2 bytes, 3 are
	/// allocated and offset 2 is set to 0. The caller owns the result and must release it with
	/// Marshal.FreeHGlobal.
	/// </summary>
	internal static nint StringToUtf8Ptr(string s)
	{
		var bytes = System.Text.Encoding.UTF8.GetBytes(s);
		var ptr = Marshal.AllocHGlobal(bytes.Length + 1);
		Marshal.Copy(bytes, 0, ptr, bytes.Length);
		Marshal.WriteByte(ptr, bytes.Length, 0);
		return ptr;
	}

	/// <summary>
	/// If an allocation throws partway, the slots not yet filled are still zero, so FreeStringArray
	/// releases only the strings already created before the exception is rethrown.
	/// </summary>
	internal static nint[] MarshalStringArray(string[] strings)
	{
		var ptrs = new nint[strings.Length];
		try
		{
			for (var i = 0; i < strings.Length; i++)
			{
				ptrs[i] = StringToUtf8Ptr(strings[i]);
			}
		}
		catch
		{
			FreeStringArray(ptrs);
			throw;
		}
		return ptrs;
	}

	/// <summary>
	/// Skips zero entries and zeroes each slot it frees, so calling this twice on the same array
	/// never frees a pointer twice.
	/// </summary>
	internal static void FreeStringArray(nint[] ptrs)
	{
		for (var i = 0; i < ptrs.Length; i++)
		{
			if (ptrs[i] != nint.Zero)
			{
				Marshal.FreeHGlobal(ptrs[i]);
				ptrs[i] = nint.Zero;
			}
		}
	}
}
