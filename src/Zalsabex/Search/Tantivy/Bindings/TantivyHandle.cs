using System.Runtime.InteropServices;

namespace Zalsabex.Search.Tantivy.Bindings;

/// <summary>
/// An open native index; closed when the last reference (the index itself or an open batch's
/// writer) is released.
/// </summary>
internal sealed class TantivyHandle : SafeHandle
{
	public TantivyHandle(nint handle)
		: base(IntPtr.Zero, ownsHandle: true)
	{
		SetHandle(handle);
	}

	public override bool IsInvalid => handle == IntPtr.Zero;

	protected override bool ReleaseHandle()
	{
		TantivyNative.tantivy_close_index(handle);
		return true;
	}
}

/// <summary>
/// A cursor over an index's spelling data, freed with tantivy_spelling_free.
/// </summary>
internal sealed class SpellingCursorHandle : SafeHandle
{
	public SpellingCursorHandle()
		: base(IntPtr.Zero, ownsHandle: true)
	{
	}

	public override bool IsInvalid => handle == IntPtr.Zero;

	protected override bool ReleaseHandle()
	{
		TantivyNative.tantivy_spelling_free(handle);
		return true;
	}
}
