/*
 * Owns a token handle and closes it with CloseHandle when released; zero and minus one count as
 * invalid.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

namespace Pri.LongPath {
    internal class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid {
        [DllImport("kernel32.dll", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        private static extern bool CloseHandle(IntPtr handle);

        private SafeTokenHandle() : base(true) { }

        internal SafeTokenHandle(IntPtr handle) : base(true) {
            SetHandle(handle);
        }

        /// <summary>
        /// Each read makes a new handle holding zero, which counts as invalid, so CloseHandle is
        /// never called for it.
        /// </summary>
        internal static SafeTokenHandle InvalidHandle => new SafeTokenHandle(IntPtr.Zero);

        protected override bool ReleaseHandle() {
            return CloseHandle(handle);
        }
    }
}
