using System;
using System.Runtime.InteropServices;

namespace Base;

public static partial class Utils
{
    /// <summary>
    /// Sets count bytes from dest to the low byte of value, as C's memset does.
    /// </summary>
    public static unsafe void memset(IntPtr dest, int value, nuint count)
    {
        NativeMemory.Fill((void*)dest, count, (byte)value);
    }
}
