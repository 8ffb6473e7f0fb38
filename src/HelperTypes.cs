/*
 * Holds 31 values of one type inline in a struct and exposes its storage, either as a read-only
 * span or as a reference to one element, by treating the buffer as a reference to its first
 * element.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable CS8618
#pragma warning disable CS9265

/// <summary>
/// The InlineArray attribute repeats _element0 31 times in a row, so the struct stores 31 T values.
/// </summary>
[StructLayout(LayoutKind.Auto)]
[global::System.Runtime.CompilerServices.InlineArray(31)]
internal struct InlineArrayBuffer<T>
{
    private T _element0;
}

#pragma warning restore CS8618
#pragma warning restore CS9265

internal sealed class InlineArrayHelpers
{
    /// <summary>Gets a ReadOnlySpan of length 'length' from the inline buffer.</summary>
    internal static global::System.ReadOnlySpan<TElement> InlineArrayAsReadOnlySpan<TBuffer, TElement>(in TBuffer buffer, int length)
    {
        // Spans length elements starting at the first element; length must not exceed the buffer's
        // element count.
        return global::System.Runtime.InteropServices.MemoryMarshal.CreateReadOnlySpan(
            ref global::System.Runtime.CompilerServices.Unsafe.As<TBuffer, TElement>(
                ref global::System.Runtime.CompilerServices.Unsafe.AsRef(in buffer)),
            length);
    }

    /// <summary>Gets a reference to the element at <paramref name="index"/> from the inline buffer.</summary>
    internal static ref TElement InlineArrayElementRef<TBuffer, TElement>(ref TBuffer buffer, int index)
    {
        // Steps index elements past the first, so index 3 gives the fourth slot; the index is not
        // checked against the buffer size.
        return ref global::System.Runtime.CompilerServices.Unsafe.Add(
            ref global::System.Runtime.CompilerServices.Unsafe.As<TBuffer, TElement>(ref buffer),
            index);
    }
}
