/*
 * Owns a native batch writer and its index handle: freeing an unconsumed handle abandons the batch
 * and releases the index, while Consume hands both to the caller instead.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Zalsabex.Search.Tantivy.Bindings;

[SuppressMessage("Minor Code Smell", "S3881:\"IDisposable\" should be implemented correctly", Justification = "Dispose pattern intentionally bypasses default disposal logic.")]
internal sealed class TantivyWriterHandle : SafeHandle
{
   private TantivyHandle _index;

   public TantivyWriterHandle()
      : base(IntPtr.Zero, ownsHandle: true)
   {
   }

   public override bool IsInvalid => handle == IntPtr.Zero;
   internal void SetWriter(nint writer, TantivyHandle index)
   {
      _index = index;
      SetHandle(writer);
   }

   internal nint Consume(out TantivyHandle index)
   {
      index = _index;
      var writer = handle;
      // Invalidating keeps ReleaseHandle from running, so the caller now owns both the writer and
      // the index.
      SetHandleAsInvalid();
      return writer;
   }

   protected override bool ReleaseHandle()
   {
      TantivyNative.tantivy_abandon_batch(handle);
      _index.DangerousRelease();
      return true;
   }
}
