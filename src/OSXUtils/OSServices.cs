/*
 * Declares P/Invoke entry points into the macOS OSServices framework for looking up the current
 * user's identity and its picture. The calls run in order: create a query, execute it, copy its
 * results array, then read image data and its type from each identity.
 */
using System;
using System.Runtime.InteropServices;

namespace OSXUtils
{
    public static class OSServices
    {
        public const string LibraryPath = "/System/Library/Frameworks/CoreServices.framework/Versions/Current/Frameworks/OSServices.framework/Versions/Current/OSServices";

        [DllImport(OSServices.LibraryPath, EntryPoint = "CSIdentityQueryCreateForCurrentUser")]
        public extern static IntPtr /* CSIdentityQueryRef */ CSIdentityQueryCreateForCurrentUser(IntPtr /* CFAllocatorRef */ alloc);

        /// <summary>
        /// Boolean is one byte in Core Foundation, hence the U1 return marshalling; flags take the
        /// constants below ORed together.
        /// </summary>
        [DllImport(OSServices.LibraryPath, EntryPoint = "CSIdentityQueryExecute")]
        [return: MarshalAs(UnmanagedType.U1)]
        public extern static bool /* Boolean */ CSIdentityQueryExecute(IntPtr /* CSIdentityQueryRef */ query, uint /* CSIdentityQueryFlags */ flags, IntPtr /* CFErrorRef */ error);

        [DllImport(OSServices.LibraryPath, EntryPoint = "CSIdentityQueryCopyResults")]
        public extern static IntPtr /* CFArrayRef */ CSIdentityQueryCopyResults(IntPtr /* CSIdentityQueryRef */ query);

        /// <summary>
        /// Get functions return references the caller does not own, so these must not be released.
        /// </summary>
        [DllImport(OSServices.LibraryPath, EntryPoint = "CSIdentityGetImageData")]
        public extern static IntPtr /* CFDataRef */ CSIdentityGetImageData(IntPtr /* CSIdentityRef */ identity);

        [DllImport(OSServices.LibraryPath, EntryPoint = "CSIdentityGetImageDataType")]
        public extern static IntPtr /* CFStringRef */ CSIdentityGetImageDataType(IntPtr /* CSIdentityRef */ identity);

        public static readonly uint kCSIdentityQueryGenerateUpdateEvents = 1;
        public static readonly uint kCSIdentityQueryIncludeHiddenIdentities = 2;
    }
}
