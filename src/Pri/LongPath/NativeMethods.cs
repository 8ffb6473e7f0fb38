using System;
using System.Runtime.InteropServices;

namespace Pri.LongPath
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Closes a search handle from the FindFirstFile family.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool FindClose(IntPtr handle);
    }
}
