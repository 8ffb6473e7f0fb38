using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DalriVik.Collections;

#if !SYSTEM_RUNTIME_INTEROPSERVICES_INLINEARRAY

file static class InlineArrayHelpers
{
    public static ReadOnlySpan<TElement> InlineArrayAsReadOnlySpan<TBuffer, TElement>(
        in TBuffer buffer,
        int length
    )
    {
        return MemoryMarshal.CreateReadOnlySpan(
            ref Unsafe.As<TBuffer, TElement>(ref Unsafe.AsRef(in buffer)),
            length
        );
    }

    public static ref TElement InlineArrayElementRef<TBuffer, TElement>(
        ref TBuffer buffer,
        int index
    )
    {
        return ref Unsafe.Add(ref Unsafe.As<TBuffer, TElement>(ref buffer), index);
    }
}

#endif
