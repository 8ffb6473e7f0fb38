using System;
using System.Runtime.InteropServices;

namespace Sqlite.Canary
{
    // strlen(NULL) dereferences null: a native fault that no managed handler
    // catches.
    internal static class NativeCrash
    {
        // Per platform: the C runtime has a different name on each.
        [DllImport("ucrtbase", EntryPoint = "strlen")] static extern nuint StrlenWindows(nint s);
        /// <summary>
        /// Apple platforms and Android resolve the C runtime as "libc".
        /// </summary>
        [DllImport("libc", EntryPoint = "strlen")]     static extern nuint StrlenLibc(nint s);
        /// <summary>
        /// Every other platform falls through to glibc's full soname.
        /// </summary>
        [DllImport("libc.so.6", EntryPoint = "strlen")] static extern nuint StrlenLinux(nint s);

        public static void Crash()
        {
            nuint n = OperatingSystem.IsWindows() ? StrlenWindows(IntPtr.Zero)
                : OperatingSystem.IsMacOS() || OperatingSystem.IsIOS() || OperatingSystem.IsAndroid()
                    ? StrlenLibc(IntPtr.Zero)
                    : StrlenLinux(IntPtr.Zero);
            // Reached only if strlen returned, so the step still fails instead of passing.
            throw new InvalidOperationException($"strlen(NULL) returned {n}");
        }
    }
}
